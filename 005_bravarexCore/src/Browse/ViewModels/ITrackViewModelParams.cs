namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Track row switches handed to a view model through its parameters.
    /// </summary>
    public interface ITrackViewModelParams : ITrackViewModel
    {
    }
}
