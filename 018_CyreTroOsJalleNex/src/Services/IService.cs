/*
 * Exposes the configuration that a service's HTTP calls are made with.
 */
namespace CyreTro.Os.JalleNex.Services
{
    public interface IService
    {
        ServiceConfiguration configuration { get; }
    }
}
