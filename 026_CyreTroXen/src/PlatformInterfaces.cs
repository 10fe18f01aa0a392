namespace CyreTro.Xen
{
    // Platform services the host builds (004 Setup) for the core, which passes them on.
    public interface INetworkInfo
    {
    }

    public interface IExceptionFormatter
    {
    }

    public interface ICryptographyUtilities
    {
    }

    public interface IFrameworkRuntime
    {
    }

    public interface IHttpUtility
    {
    }

    public interface ISystemInfo
    {
        EPlatform Platform { get; }
    }

    public interface ISystemExtendedInfo : ISystemInfo
    {
        string OSVersionString { get; }
        string XamarinVersionString { get; }
    }
}
