namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// An endpoint screen shown as a table.
    /// </summary>
    public interface ITableViewModel : IEndpointViewModel
    {
    }

    public interface IMinimalArtistViewModel : IEndpointViewModel
    {
    }
}
