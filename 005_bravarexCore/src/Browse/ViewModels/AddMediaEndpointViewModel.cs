using System;
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using bravarex.Core.Common.ViewModels;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Lists every endpoint that can be shown in Browse, each with a switch that adds or removes
    /// it; a streaming service that needs a login asks the caller's command to open its login.
    /// </summary>
    public class AddMediaEndpointViewModel : BravarexViewModelBase<DefaultViewModelParams>, IAddMediaEndpointViewModel
    {
        private readonly AdjustConfiguredEndpointCollection endpointCollection;

        public AddMediaEndpointViewModel(IMvxCommand<string> commandStreamingServiceLogin)
        {
            var cellViewModelFactory = new MediaEndpointCellViewModelFactory(store, log, NavigationService, textProvider, id => commandStreamingServiceLogin.Execute(id));
            endpointCollection = new AdjustConfiguredEndpointCollection(action => InvokeOnMainThread(action), store, log, cellViewModelFactory);

            // Configured endpoints are removed; the others are added, or signed in to first when
            // they need it.
            CommandToggleConfiguredMediaEndpoint = new MvxCommand<IMediaEndpointCellViewModel>(cell =>
            {
                var command = cell.IsConfigured ? cell.CommandDelete
                            : cell.RequiresAuthentication ? cell.CommandAuthenticate
                            : cell.CommandConfigure;
                if (command?.CanExecute() == true)
                {
                    command.Execute();
                }
            });
        }

        public IGroupedEndpointCollection EndpointCollection => endpointCollection;

        public MvxCommand<IMediaEndpointCellViewModel> CommandToggleConfiguredMediaEndpoint { get; }

        public override void OnInitialized()
        {
            PageTitle = textProvider.Text("Browse.AddMediaSources.Title", "Music Sources");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                endpointCollection.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
