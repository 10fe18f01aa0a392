namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Parameters of the table and grid screens, one per endpoint action (browse, list, match).
    /// </summary>
    public interface IBrowseTableViewModelParams : IEndpointViewModelParams
    {
    }

    public interface IListTableViewModelParams : IEndpointViewModelParams
    {
    }

    public interface IMatchTableViewModelParams : IEndpointViewModelParams
    {
    }

    public interface IBrowseGridViewModelParams : IGridViewModelParams
    {
    }

    public interface IListGridViewModelParams : IGridViewModelParams
    {
    }

    public interface IMatchGridViewModelParams : IGridViewModelParams
    {
    }

    public interface IMinimalArtistViewModelParams : IEndpointViewModelParams
    {
    }
}
