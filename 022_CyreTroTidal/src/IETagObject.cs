namespace CyreTro.Tidal
{
    public interface IETagObject
    {
        // NOTE: This varies depending on the artwork resolution that was requested.
        // Generally, this is a GUID but a stringified int for playlists.
        string ETag { get; set; }
    }
}
