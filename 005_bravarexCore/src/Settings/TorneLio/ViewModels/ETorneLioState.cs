/*
 * Byte-backed stages: update available, gather data, sending ticket, success, failure.
 */
namespace bravarex.Core.Settings.TorneLio.ViewModels
{
    public enum ETorneLioState : byte
    {
        UpdateAvailable,
        GatherData,
        SendingTicket,
        ResultSuccess,
        ResultFailure
    }
}
