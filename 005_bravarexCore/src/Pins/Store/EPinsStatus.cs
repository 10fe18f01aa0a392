namespace bravarex.Core.Pins.Store
{
    /// <summary>
    /// Kept in step with Pins.EPinsStatus; a change to one list must also be made in the other.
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
