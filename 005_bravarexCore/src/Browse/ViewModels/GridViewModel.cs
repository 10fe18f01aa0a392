/*
 * Grid endpoint view model that copies GridStyle from its parameters before the base
 * initialisation runs, and throws InvalidOperationException if Parameters is null.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public class GridViewModel : EndpointViewModel<IGridViewModelParams>, IGridViewModel
    {
        public EGridStyle GridStyle { get; private set; }
        
        public override void OnInitialized()
        {
            var parameters = Parameters ?? throw new System.InvalidOperationException("GridViewModel was initialised with the wrong type of parameters");
            GridStyle = parameters.GridStyle;
            base.OnInitialized();
        }
    }
}
