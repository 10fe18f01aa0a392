namespace CyreTro.Os.Support
{
    /// <summary>
    /// Image services of the host; none of its members are used yet.
    /// </summary>
    public interface IImagingHelper
    {
    }
}
