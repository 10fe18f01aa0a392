using System;
using System.Threading.Tasks;
using bravarex.Core.Common.Snapshots.Sessions;
using bravarex.Core.Navigation;
using CyreTro.Os.App;
using meldaTo;

namespace bravarex.Core.Browse
{
    /// <summary>
    /// Follows the album and artist ids a streaming service puts on its items: fetches the linked
    /// item from its endpoint and opens it, in place of the open actions. From the queue or now
    /// playing it opens in the Browse tab.
    /// </summary>
    internal class LinkToManager : ILinkToManager, IDisposable
    {
        private readonly ILog log;
        private readonly INavigationService navigationService;
        private readonly IBrowseManager browseManager;
        private readonly ITagManager tagManager;
        private readonly IWatchableThread thread;
        private readonly ILocalisedTextProvider textProvider;
        private bool disposed;

        public LinkToManager(ILog log, INavigationService navigationService, IBrowseManager browseManager, ITagManager tagManager, IWatchableThread thread, ILocalisedTextProvider textProvider)
        {
            this.log = log;
            this.navigationService = navigationService;
            this.browseManager = browseManager;
            this.tagManager = tagManager;
            this.thread = thread;
            this.textProvider = textProvider;
        }

        public string GetLinkedAlbumId(IMediaMetadata item) => item?[tagManager.Audio.AlbumId]?.Value;

        public string GetLinkedArtistId(IMediaMetadata item) => item?[tagManager.Audio.ArtistId]?.Value;

        /// <summary>
        /// Null when the endpoint is not known.
        /// </summary>
        public async Task<IMediaDatum> GetLinkedItem(string endpointId, EFetchByIdType type, string itemId)
        {
            var endpoint = browseManager.MediaEndpoint(endpointId);
            if (endpoint == null)
            {
                return null;
            }

            IMediaDatum linkedItem = null;
            using (var controller = new SessionFetchByIdController(endpoint, thread, textProvider))
            {
                await controller.FetchDatumById(type, itemId, datum => linkedItem = datum);
            }
            return linkedItem;
        }

        public async Task<bool> DoNavigateToLinkedItem(string sourceHandler, string endpointId, EFetchByIdType type, string itemId, bool isQueueOrNowPlaying)
        {
            try
            {
                var linkedItem = await GetLinkedItem(endpointId, type, itemId);
                if (linkedItem == null || disposed)
                {
                    return false;
                }

                var navigationInformation = NavigateMetadataInformation.BasicNavigation(endpointId, linkedItem);
                if (isQueueOrNowPlaying)
                {
                    navigationService.StartMultiNavigation()
                        .ChangeAppTab(Constants.kTabBrowse)
                        .NavigateInto(Constants.kTabBrowse, navigationInformation)
                        .Complete();
                }
                else
                {
                    // From an item's actions (or its information page): the actions close, then the page opens on the tab.
                    navigationService.StartMultiNavigation()
                        .ClearOpenActions(sourceHandler)
                        .NavigateInto(sourceHandler, navigationInformation)
                        .Complete();
                }
                return true;
            }
            catch (Exception e)
            {
                log.With(nameof(LinkToManager), nameof(DoNavigateToLinkedItem)).Write("Failed to open linked item", e);
                return false;
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
