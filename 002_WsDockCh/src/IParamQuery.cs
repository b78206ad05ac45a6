/*
 * Contract for a named query that runs against one container and returns an IResult.
 */
namespace WsDockCh
{
    public interface IParamQuery
    {
        IResult Execute(string containerName);

        string Name { get; }
    }
}
