/*
 * Lets a user edit a playlist's name and description. The params object carries the endpoint, the
 * playlist id and the current values, and OnInitialized copies those values into the editable
 * fields. Each edit re-checks whether the update command may run. Running it dispatches a
 * ModifyAction to the store with only the tags that changed, keyed by the playlist id, and then
 * closes the open actions for the source handler. Cancel only closes them.
 */
using System;

using MvvmCross.Commands;

using bravarex.Core.Browse.Store;

using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Common.ViewModels.ModifyPlaylistMetadata
{
    /// <summary>
    /// Provides parameters that can be passed by consumers to
    /// the <see cref="IModifyPlaylistMetadataViewModel"/>'s 
    /// <see cref="IBravarexViewModel.Init(IBravarexViewModelParams)"/>
    /// implementation.
    /// </summary>
    public class ModifyPlaylistMetadataViewModelParams : BravarexViewModelParams,
                                                         IModifyPlaylistMetadataViewModelParams
    {
        public ModifyPlaylistMetadataViewModelParams(
            string sourceHandler, 
            string routeSegment,
            string endpointId,
            string playlistId,
            string currentName,
            string currentDescription) : base(sourceHandler, routeSegment)
        {
            EndpointId = endpointId;
            PlaylistId = playlistId;
            CurrentName = currentName;
            CurrentDescription = currentDescription;
        }

        public string PlaylistId { get; }
        public string EndpointId { get; }
        public string CurrentName { get; }
        public string CurrentDescription { get; }
    }

    /// <summary>
    /// Allows users to modify the <see cref="CurrentName"/> and
    /// <see cref="CurrentDescription"/> of a playlist.
    /// </summary>
    public class ModifyPlaylistMetadataViewModel : BravarexViewModelBase<IModifyPlaylistMetadataViewModelParams>,
                                                   IModifyPlaylistMetadataViewModel
    {
        private string newName;
        private string newDescription;

        private readonly ITagManager tagManager;

        public ModifyPlaylistMetadataViewModel() : base()
        {
            // Supplies the tag keys for the title, description and browse id used in the update
            // command.
            tagManager = new TagManager();

            PageTitle = textProvider.Text("Actions.Playlist.Modify.Title", "Modify Playlist");
            // The command is enabled only when a field differs from its current value after
            // trimming. A null on either side stays null through ?. instead of being trimmed. For
            // example, 'Mix ' against 'Mix' leaves the command disabled.
            CommandUpdateDetails = new MvxCommand(execute:() =>
            {
                // Tags start empty, and each field is added only if it differs exactly, untrimmed,
                // from its current value. So editing just the description sends a single
                // description tag.
                var tags = new MediaDatum(string.Empty);
                if (newName != CurrentName)
                {
                    tags.Add(tagManager.Playlist.Title, newName);
                }

                if (newDescription != CurrentDescription)
                {
                    tags.Add(tagManager.Audio.Description, newDescription);
                }

                var successToastText = textProvider.Text("Actions.Section.Playlist.UpdateDetails.Success",
                                                           "Playlist details updated");
                var failureToastText = textProvider.Text("Actions.Section.Playlist.UpdateDetails.Failed",
                                                         "Failed to update playlist details");

                // The playlist being modified is identified by a separate datum that holds only
                // its browse id.
                var currentPlaylistDatum = new MediaDatum(string.Empty);
                currentPlaylistDatum.Add(tagManager.Browse.Id, Parameters.PlaylistId);

                var modifyAction = new ModifyAction(Parameters.EndpointId, currentPlaylistDatum, tags,
                                                    successToastText, failureToastText);

                // The success and failure toast texts travel inside the action, and the dialog is
                // closed right after dispatch.
                store.Dispatch(modifyAction);

                NavigationService.ClearOpenActions(SourceHandler);
            }, canExecute:() => newName?.Trim() != CurrentName?.Trim()
                                || newDescription?.Trim() != CurrentDescription?.Trim());

            CommandCancel = new MvxCommand(() => NavigationService.ClearOpenActions(SourceHandler));
        }

        public override void OnInitialized()
        {
            // Both setters raise CanExecuteChanged. Because the fields then equal the current
            // values, the update command starts disabled.
            NewName = Parameters.CurrentName;
            NewDescription = Parameters.CurrentDescription;
        }

        /// <summary>
        /// The update command compares the edits against these read-only views of the parameters.
        /// </summary>
        public string CurrentName => Parameters.CurrentName;
        public string CurrentDescription => Parameters.CurrentDescription;

        protected override bool SubscribeToRoomChanges => false;

        public string NewName
        {
            get => newName;
            set
            {
                // Assuming there's always a value to trim is
                // naive, and crashes on null inputs
                var hasChanged = this.SetProperty(ref newName, value);
                // SetProperty reports whether the stored value actually changed, and only then is
                // the update command asked to re-query canExecute.
                if (hasChanged)
                {
                    CommandUpdateDetails.RaiseCanExecuteChanged();
                }
            }
        }
        public string NewDescription
        {
            get => newDescription;
            set
            {
                // Assuming there's always a value to trim is
                // naive, and crashes on null inputs
                var hasChanged = this.SetProperty(ref newDescription, value);
                if (hasChanged)
                {
                    CommandUpdateDetails.RaiseCanExecuteChanged();
                }
            }
        }

        public IMvxCommand CommandCancel { get; }
        public IMvxCommand CommandUpdateDetails { get; }
    }
}
