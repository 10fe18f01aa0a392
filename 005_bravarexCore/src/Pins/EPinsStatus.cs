namespace bravarex.Core.Pins
{
    /// <summary>
    /// Stages of pin availability for a room, from waiting for the device to having content.
    /// </summary>
    public enum EPinsStatus
    {
        // Whilst waiting for the device to send a ready signal (should be quick)
        WaitingForRoom,
        // There's no pin service - either not connected or 'Pins' simply isn't supported on this device.
        Unsupported,
        // There's a service, but we have no pins on this device
        Empty,
        // Something has gone wrong
        Error,
        // We have content
        HasPins
    }
}
