/*
 * Contract for one named parameter query: Execute runs it for a VM name and returns an IResult,
 * and SupportedVersions lists handled versions.
 */
using System.Collections.Generic;
using System.Management;

namespace wsVMMSCh
{
    //--------------------------------------------------------------
    /// <summary>
    /// Interface for parameters query.
    /// </summary>
    //--------------------------------------------------------------
    internal interface IParamQuery
    {
        IResult Execute(string vmName);
        string Name { get; }

        List<int> SupportedVersions { get; }
    }
}
