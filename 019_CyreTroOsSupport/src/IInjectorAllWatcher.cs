using CyreTro.Net.ControlPoint;

namespace CyreTro.Os.Support
{
    /// <summary>Told of each device InjectorAll finds and loses, under InjectorAll's lock.</summary>
    public interface IInjectorAllWatcher
    {
        void OnDeviceAdded(ICpDevice aDevice);
        void OnDeviceRemoved(ICpDevice aDevice);
    }
}
