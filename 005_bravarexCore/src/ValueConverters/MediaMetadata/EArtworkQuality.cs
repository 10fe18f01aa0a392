namespace bravarex.Core.ValueConverters.MediaMetadata
{
    /// <summary>
    /// Quality of artwork that is actually available.
    /// </summary>
    public enum EQuality
    {
        High,
        Medium,
        Low,
        Unknown
    }

    // This enum does nothing right now, but is passed to
    // DehumanizeMediaMetadataValueConverter.Convert as content url quality
    // modifier, so that actual functionality can be added in a future.  In
    // other words, lets us avoid the need to update the applications if future
    // controllers change 'what quality is the right quality'.
    public enum EDesiredArtworkQuality
    {
        Default,
        BestAvailable
    }
}
