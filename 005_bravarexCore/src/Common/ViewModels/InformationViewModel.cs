using bravarex.Core.Browse;
using bravarex.Core.Common.ViewModels.Information;
using bravarex.Core.Navigation;
using bravarex.Core.Support.Extensions;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace bravarex.Core.Common.ViewModels
{
    /// <summary>
    /// Screen model for an item's details page. It shows the metadata already to hand straight
    /// away, then replaces it with extra details from the media endpoint when that endpoint
    /// supports them.
    /// </summary>
    public class InformationViewModel : BravarexViewModelBase<InformationViewModelParams>, IInformationViewModel
    {
        private readonly ITagManager tagManager;
        private readonly IBrowseManager browseManager;
        private readonly List<IInformationValue> details;
        private readonly List<IInformationSection> sections;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly IInformationValueFactory informationValueFactory;
        private readonly IEndpointAvailabilityManager endpointAvailabilityManager;
        private readonly ResetableCancellationTokenSource futherInfoCancellationTokenSource;

        private Task initialTask;

        private bool hasFetched;
        private string headerArtworkUri;
        private bool fetchingFurtherInfo;
        private IDisposable endpointWatcher;

        public InformationViewModel(
            ILog log = null,
            IStore<AppState> store = null,
            IBrowseManager browseManager = null,
            INavigationService navService = null,
            ILocalisedTextProvider textProvider = null,
            IEndpointAvailabilityManager endpointAvailabilityManager = null,
            ICurrentRoomDetailProvider roomDetailProvider = null) : base(log, store, textProvider, navService, roomDetailProvider)
        {
            hasFetched = false;
            // Starts as true and is cleared once there is no endpoint, the endpoint shows it has no
            // extra info, the info was already fetched, or the fetch completes.
            fetchingFurtherInfo = true;
            this.browseManager = browseManager ?? MvvmCross.Mvx.IoCProvider.Resolve<IBrowseManager>();
            this.endpointAvailabilityManager = endpointAvailabilityManager ?? MvvmCross.Mvx.IoCProvider.Resolve<IEndpointAvailabilityManager>();
            tagManager = new TagManager();
            details = new List<IInformationValue>();
            sections = new List<IInformationSection>();
            cancellationTokenSource = new CancellationTokenSource();
            futherInfoCancellationTokenSource = new ResetableCancellationTokenSource();
            informationValueFactory = new InformationValueFactory(
                tagManager,
                this.browseManager.LinkToManager,
                textProvider,
                GetComposerSearchTag,
                CreateLinkAction,
                CreateSearchAction
            );

            CommandShowArtworkView = new MvxCommand(() =>
            {
                // Placeholder artwork has no full-screen view.
                if (Metadata.GetHighResArtworkUri() == "res:Artwork.Default" || Metadata.GetHighResArtworkUri() == "res:ArtistImage.Default") return;

                var nav = NavigateMetadataInformation.ShowArtwork(new MediaDatum(Metadata, MediaEndpointId), MediaEndpointId);

                NavigationService
                    .StartMultiNavigation()
                    .NavigateRoot("More")
                    .NavigateRoot("Rooms")
                    .NavigateInto("FullscreenArtwork", nav)
                    .Complete();
            }, () => !NavigationService.IsNavigating);

            CommandDismiss = new MvxCommand(() => NavigationService.NavigateRoot(SourceHandler), () => !NavigationService.IsNavigating);
        }

        public override void OnInitialized()
        {
            PopulateWithAlreadyPresentMetadata();

            if (!string.IsNullOrEmpty(MediaEndpointId))
            {
                endpointWatcher = endpointAvailabilityManager.SubscribeForChangesOn(MediaEndpointId, (isPresent, endpoint) =>
                {
                    try
                    {
                        OnEndpointUpdated(endpoint);
                    }
                    catch (Exception e)
                    {
                        log.With(nameof(Information), "OnEndpointChanged").Write("Subscription failed.", e);
                    }
                });
            }
            else
            {
                FetchingFurtherInformation = false;
            }
        }

        //Properties
        public string HeaderArtworkUri
        {
            get => headerArtworkUri;
            private set => SetProperty(ref headerArtworkUri, value);
        }

        public bool FetchingFurtherInformation
        {
            get => fetchingFurtherInfo;
            private set => SetProperty(ref fetchingFurtherInfo, value, "FetchingFurtherInformation");
        }

        //Models
        public IMediaMetadata Metadata => Parameters.Metadata;
        public string MediaEndpointId => Parameters.MediaEndpointId;

        public IReadOnlyList<IInformationSection> Sections => sections;
        public IReadOnlyList<IInformationValue> Details => details;

        //Commands
        public IMvxCommand CommandShowArtworkView { get; }
        public IMvxCommand CommandDismiss { get; }

        private void PopulateWithAlreadyPresentMetadata()
        {
            PageTitle = ValueConverters.MediaMetadata.MediaMetadataTitleValueConverter.Convert(Metadata, tagManager);
            HeaderArtworkUri = Metadata != null ? Metadata.GetHighResArtworkUri() : "res:Artwork.Default";

            // Details are built off the main thread and applied on it, where the view reads them;
            // the task ends once they are applied. Dispose cancels this token, but that only
            // helps if it fires before the task starts.
            initialTask = Task.Run(() =>
            {
                var newValues = informationValueFactory.GetInformationValues(Metadata);
                return InvokeOnMainThreadAsync(() => SetNewDetails(newValues));
            }, cancellationTokenSource.Token);

            // The initial task is replaced with a completed one once it finishes, so later
            // continuations run at once.
            initialTask.ContinueWith(_ =>
            {
                initialTask = Task.CompletedTask;
            });
        }

        private void SetNewDetails(IEnumerable<IInformationValue> newValues)
        {
            details.Clear();
            sections.Clear();

            SuppliementDetails(newValues);
        }

        private void SuppliementDetails(IEnumerable<IInformationValue> newValues)
        {
            details.AddRange(newValues);

            if (!details.Any())
            {
                sections.Clear();
                RaisePropertyChanged(nameof(Details));
                RaisePropertyChanged(nameof(Sections));
                return;
            }

            // Sections record where each key's values start and how many there are. Equal keys
            // must be next to each other in details for an index plus a count to cover them. For
            // example, keys A,A,B give A(0,2) and B(2,1).
            var newSections = details.GroupBy(x => x.Key).Select(x =>
            {
                var index = details.IndexOf(x.First());
                var count = x.Count();

                return new InformationSection(x.Key, index, count);
            });

            sections.AddRange(newSections);

            RaisePropertyChanged(nameof(Details));
            RaisePropertyChanged(nameof(Sections));
        }

        private void OnEndpointUpdated(IProxyMediaEndpoint endpoint)
        {
            // Any fetch still in flight from an earlier endpoint update is cancelled before this
            // one is handled.
            futherInfoCancellationTokenSource.Reset();

            // A null endpoint cancels the pending fetch but leaves the busy flag unchanged.
            if (endpoint == null) return;

            if (!endpoint.Attributes.Contains("GetFurtherInfo"))
            {
                FetchingFurtherInformation = false;
                return;
            }

            // this bool is here to prevent CW re-querying for further info just because the specific endpoint it has been 
            // detected as having become unavailable, then available again
            if (hasFetched)
            {
                FetchingFurtherInformation = false;
                return;
            }

            // Copy so we don't hold on to this while closing
            var token = futherInfoCancellationTokenSource.Token;

            // There is a potential race condition on startup where by the endpoints attributes may change after this information page is initialised
            Do.Assert(initialTask != null, "Endpoint subscription called before an initial fetch has been scheduled");
            // Extra details are applied only after the initial details, so the earlier result
            // cannot overwrite the later one.
            initialTask.ContinueWith(_ =>
            {
                endpoint.GetFurtherInfo(Metadata, token).ContinueWith(t =>
                {
                    // Set only once a fetch has run to its end, so one cancelled by a later
                    // endpoint update does not stop that update from fetching again.
                    hasFetched = true;
                    FetchingFurtherInformation = false;

                    if (t.IsFaulted)
                    {
                        log.With(nameof(InformationViewModel), nameof(endpoint.GetFurtherInfo)).Write("Failed to fetch further info", t.Exception.GetBaseException());
                        return;
                    }

                    var newValues = informationValueFactory.GetInformationValues(t.Result);
                    InvokeOnMainThread(() => SetNewDetails(newValues));
                }, token,
                // Don't bother continuing if we get cancelled
                TaskContinuationOptions.NotOnCanceled |
                // Want to make sure we call the set new details to take advantage of requerying for ArtistArtwork
                TaskContinuationOptions.ExecuteSynchronously,
                // We don't want to risk using the same scheduler as gets used above which is MvvmCross's main thread one
                // We also don't want to cancel the above thread at any point while still potentially wanting to run this
                TaskScheduler.Default);
            }, token);
        }

        /// <summary>
        /// Returns null when there is no endpoint, so the value factory gets no link action.
        /// </summary>
        private Action CreateLinkAction(EFetchByIdType fetchType, string itemId)
        {
            if (string.IsNullOrEmpty(MediaEndpointId)) return default;

            return () =>
            {
                browseManager.LinkToManager.DoNavigateToLinkedItem(SourceHandler, MediaEndpointId, fetchType, itemId, SourceHandler != "Browse");
            };
        }

        private Action CreateSearchAction(ITag tag, ITag itemType, string itemID, string value, string imageURI)
        {
            if (string.IsNullOrEmpty(MediaEndpointId)) return default;

            return () =>
            {
                store.Dispatch(new Search.Store.RecordRecentSearch(tag, itemType, itemID, value, imageURI));

                var navChain = NavigationService
                    .StartMultiNavigation()
                    .NavigateBack(SourceHandler, RouteSegment) // Close the information page
                    .NavigateRoot("Discovery") // Back to discovery tab
                    .ChangeAppTab("Browse"); // On the browse tab

                // From here on out we are going to front of the search tree
                MediaEndpointNavigationHandler.NavigateToFixedTermSearch(navChain, MediaEndpointId, value, tag);

                navChain.Complete();
            };
        }

        private ITag GetComposerSearchTag(IMediaMetadata metadata)
        {
            // For these services the composer search uses the artist tag instead.
            if (metadata.IsFromTidal() || metadata.IsFromQobuz() || metadata.IsFromDeezer())
            {
                return tagManager.Audio.Artist;
            }

            return tagManager.Audio.Composer;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                endpointWatcher?.Dispose();
                // Cancels the initial detail build before the source is disposed.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                futherInfoCancellationTokenSource.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
