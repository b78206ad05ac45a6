/*
 * Contract for one named query run against a VM within a timeout.
 */
namespace ZenneTix
{
    public interface IParamQuery
    {
        IResult Execute(string vmName, int timeout);

        string Name { get; }
    }
}
