/*
 * Builds a "group\name" VM name from a VM's resource ID, the same form that StatusParamQuery
 * splits.
 */
using Microsoft.Azure.Management.Compute.Models;
using System.Text.RegularExpressions;
static class Util
{
    public static string GetFullVMName(VirtualMachine vm)
    {
        // The lazy group stops at the first slash, so ".../resourceGroups/rg1/providers/..."
        // yields rg1.
        var regex = new Regex(@"resourceGroups\/(?<group>.*?)\/");
        var matches = regex.Matches(vm.Id);
        // With no match the group stays empty, giving "\name".
        var resGr = "";
        if (matches.Count > 0)
        {
            resGr = matches[0].Groups["group"].Value;
        }

        return string.Format("{0}\\{1}", resGr, vm.Name);
    }
}
