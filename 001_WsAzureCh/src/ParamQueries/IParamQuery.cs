/*
 * Internal contract for a named query that runs against a single VM and yields a result.
 */
namespace WsAzureCh.ParamQueries
{
    internal interface IParamQuery
    {
        IResult Execute(string vmName);

        string Name { get; }
    }
}
