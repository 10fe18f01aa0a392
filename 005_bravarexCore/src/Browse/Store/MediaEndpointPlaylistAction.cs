/*
 * Defines the Redux actions that ask a media endpoint to change its playlists: create one empty or
 * with items, change its metadata or details, clear it, delete it, or add, remove or move items.
 * Every action derives from MediaEndpointPlaylistAction, which carries the target endpoint id plus
 * the texts shown when the operation succeeds or fails. MediaEndpointPlaylistMiddleware matches
 * action types by pattern and sends the operation to the endpoint's playlist handler, so the
 * actions carry only inputs and never results. Properties have private or no setters, so an action
 * is fixed once constructed.
 */
using System.Collections.Generic;
using Core.Common.Notifications;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.Store
{
    /// <summary>
    /// EndpointId selects the handler in the playlist manager, and an id not registered there ends
    /// with the failure text being shown.
    /// </summary>
    abstract class MediaEndpointPlaylistAction : Redux.IAction
    {
        protected MediaEndpointPlaylistAction(string endpointId, string successNotificationText, string failureNotificationText)
        {
            EndpointId = endpointId;
            SuccessNotificationText = successNotificationText;
            FailureNotificationText = failureNotificationText;
        }

        public string EndpointId { get; private set; }
        public string SuccessNotificationText { get;private set; }
        public string FailureNotificationText { get;private set; }
        /// <summary>
        /// Both priorities are fixed, Info for success and Error for failure. They are marked
        /// JsonIgnore, so they are left out when an action is serialized with Newtonsoft.
        /// </summary>
        [JsonIgnore]
        public ENotificationPriority SuccessNoificationPriority { get=> ENotificationPriority.Info; }
        [JsonIgnore]
        public ENotificationPriority FailureNotificationPriority { get => ENotificationPriority.Error; }
    }

    class CreateEmptyAction : MediaEndpointPlaylistAction
    {
        /// <summary>
        /// CreationInformation goes to the endpoint's CreatePlaylist unchanged; no container is
        /// needed because the playlist does not exist yet.
        /// </summary>
        public CreateEmptyAction(string mediaEndpointId, IMediaMetadata creationInformation, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            CreationInformation = creationInformation;
        }

        public IMediaMetadata CreationInformation { get; private set; }
    }

    class CreateWithItemsAction : MediaEndpointPlaylistAction
    {
        /// <summary>
        /// The item list is stored as the same reference the caller passed, so it should not be
        /// changed while the create call is running.
        /// </summary>
        public CreateWithItemsAction(string mediaEndpointId, IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            CreationInformation = creationInformation;
            ItemsToAdd = itemsToAdd;
        }

        public IMediaMetadata CreationInformation { get; private set; }
        public IReadOnlyList<IMediaMetadata> ItemsToAdd { get; private set; }
    }

    class ModifyAction : MediaEndpointPlaylistAction
    {
        /// <summary>
        /// Container identifies the existing playlist and ModificationInfo the new metadata; both
        /// go to ModifyPlaylistMetadata as they are.
        /// </summary>
        public ModifyAction(string mediaEndpointId,IMediaDatum container, IMediaMetadata modificationInfo, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            Container = container;
            ModificationInfo = modificationInfo;
        }

        public IMediaDatum Container { get; private set; }
        public IMediaMetadata ModificationInfo { get; private set; }
    }

    class ClearAction : MediaEndpointPlaylistAction
    {
        public ClearAction(string mediaEndpointId,IMediaDatum container, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            Container = container;
        }

        public IMediaDatum Container { get; private set; }
    }

    class DeleteAction : MediaEndpointPlaylistAction
    {
        public DeleteAction(string mediaEndpointId,IMediaDatum container, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            Container = container;
        }

        public IMediaDatum Container { get; private set; }
    }

    class ModifyDetailsAction : MediaEndpointPlaylistAction
    {
        public ModifyDetailsAction(string mediaEndpointId, IMediaDatum playlist, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            Playlist = playlist;
        }

        public IMediaDatum Playlist { get; }

    }

    class AddToSingleAction : MediaEndpointPlaylistAction
    {
        public AddToSingleAction(string mediaEndpointId, IMediaDatum container, IReadOnlyList<IMediaMetadata> itemsToAdd, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            Container = container;
            ItemsToAdd = itemsToAdd;
        }

        public IMediaDatum Container { get; private set; }
        public IReadOnlyList<IMediaMetadata> ItemsToAdd { get; private set; }

    }

    class RemoveAction : MediaEndpointPlaylistAction
    {
        /// <summary>
        /// The items are copied into a new list, so a lazy or later-changed sequence is read
        /// exactly once, at construction. A null sequence makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        public RemoveAction(string mediaEndpointId, IMediaDatum container, IEnumerable<IMediaMetadata> itemsToRemove, string successNotificationText, string failureNotificationText): base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            Container = container;
            ItemsToRemove = new List<IMediaMetadata>(itemsToRemove);
        }

        public IMediaDatum Container { get; private set; }
        public IReadOnlyList<IMediaMetadata> ItemsToRemove { get; private set; }
    }

    class MoveAction : MediaEndpointPlaylistAction
    {
        /// <summary>
        /// Items are copied the same way as in RemoveAction. AfterIndex is handed unchanged to the
        /// endpoint's MovePlaylistItems, which decides how the position is read.
        /// </summary>
        public MoveAction(string mediaEndpointId, IMediaDatum container, IEnumerable<IMediaMetadata> itemsToMove, int afterIndex, string successNotificationText, string failureNotificationText) : base(mediaEndpointId, successNotificationText, failureNotificationText)
        {
            Container = container;
            ItemsToMove = new List<IMediaMetadata>(itemsToMove);
            AfterIndex = afterIndex;
        }

        public IMediaDatum Container { get; private set; }
        public IReadOnlyList<IMediaMetadata> ItemsToMove { get; private set; }
        public int AfterIndex { get; private set; }
    }
}
