namespace CyreTro.Xen
{
    // Platform services the host builds (004 Setup) for the core, which passes them on; no members are called.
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

    public interface ISystemExtendedInfo
    {
    }
}
