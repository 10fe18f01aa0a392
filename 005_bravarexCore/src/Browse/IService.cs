/*
 * Anything identified by a string service id.
 */
namespace bravarex.Core.Browse
{
    public interface IService
    {
        string ServiceId { get; }
    }
}
