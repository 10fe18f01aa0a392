/*
 * Loads the sections of an endpoint's root page in one of two ways. An endpoint that supports
 * sections returns section infos. Any other endpoint returns tab strings of the form
 * "title,tagId", which are parsed here. Either way, each entry becomes a prepared
 * RootSectionViewModel. Work starts on the thread pool, moves to the watchable thread through
 * ScheduleWhenNotDisposed, and hands the results back through disposeHandler.WhenNotDisposed. If
 * the starting task faults, the failure is logged and the callback receives null. The page also
 * creates a search view model limited to this one endpoint.
 */
using bravarex.Core.Search.ViewModels;
using MvvmCross;
using meldaTo;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace bravarex.Core.Browse.ViewModels
{
    public class EndpointRootSectionedViewModel : SectionedViewModel<SectionedViewModelParams>, IEndpointRootViewModel
	{
        private const int kWaitTimeout = 2500;

        public EndpointRootSectionedViewModel() : base()
		{
            tagManager = new TagManager();
            disposeHandler = new DisposeHandler();
        }

        /// <summary>
        /// Always reports filter mode as active; the search bar works as a search field rather than
        /// a filter.
        /// </summary>
        public override bool FilterModeActive => true;
        public override ESearchBarMode SearchBarMode => ESearchBarMode.Search;
        public ISearchViewModel SearchViewModel { get; private set; }

        readonly ITagManager tagManager;
        readonly DisposeHandler disposeHandler;

		public override void OnInitialized()
		{
			base.OnInitialized();

            // Search is limited to this single endpoint. The view model is prepared before it is
            // exposed through SearchViewModel.
            var searchViewModelParams = new SingleSourceSearchViewModelParams(Parameters.SourceHandler, Parameters.RouteSegment, MediaEndpointId);
			var searchViewModel = new SearchViewModel(1000u);
			searchViewModel.Prepare(searchViewModelParams);
			SearchViewModel = searchViewModel;
		}

        public override void GetSections(Action<IReadOnlyList<ISectionViewModel>> resultCallback)
        {
            // The token and the endpoint are captured now, so a later endpoint change cannot
            // switch branches partway through, and the work keeps the token that was current when
            // it was requested. The continuation runs only when the Task.Run body faults. It logs
            // the failure and passes null, which the base class shows as an error. Because the
            // continuation shares the token, a cancelled request reports nothing.
            var cancellationToken = CancellationToken;
            var endpoint = this.endpoint;
            if (endpoint is ISectionSupportingProxyMediaEndpoint supportingEndpoint)
            {
                Task.Run(() =>
                {
                    FetchSectionsFromEndpoint(supportingEndpoint, resultCallback, cancellationToken);
                }, cancellationToken).ContinueWith(t =>
                {
                    log.With(nameof(EndpointRootSectionedViewModel), nameof(FetchSectionsFromEndpoint)).Write($"MediaEndpoint: {MediaEndpointId} - failed to retrieve sections from the endpoint.", t.Exception.GetBaseException());
                    resultCallback(null);
                }, cancellationToken, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            }
            else
            {
                Task.Run(() =>
                {
                    FetchTabsFromEndpoint(resultCallback, cancellationToken);
                }, cancellationToken).ContinueWith(t =>
                {
                    log.With(nameof(EndpointRootSectionedViewModel), nameof(FetchTabsFromEndpoint)).Write($"MediaEndpoint: {MediaEndpointId} - failed to retrieve tabs from the endpoint.", t.Exception.GetBaseException());
                    resultCallback(null);
                }, cancellationToken, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            }
        }

        private void FetchSectionsFromEndpoint(ISectionSupportingProxyMediaEndpoint endpoint, Action<IReadOnlyList<ISectionViewModel>> resultCallback, CancellationToken cancellationToken)
        {
            Mvx.IoCProvider.Resolve<IWatchableThread>().ScheduleWhenNotDisposed(disposeHandler, () =>
            {
                // Cancellation is checked only once, when the scheduled work starts; a cancel
                // after that point does not stop the fetch.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (endpoint != null)
                {
                    var sections = new List<ISectionViewModel>();
                    // Each section info becomes a RootSectionViewModel for its tag id, with the
                    // content type looked up from the endpoint subtype and track numbers hidden.
                    // The list is delivered only while the handler is not disposed.
                    endpoint.FetchSections(sectionInfos =>
                    {
                        foreach (var info in sectionInfos)
                        {
                            var param = new RootSectionViewModelParams(SourceHandler, string.Empty, MediaEndpointId, info.Title, hideHeader: false, tagId: info.Tag.Id, SectionContentTypeLookup.GetSectionTypeForContent(endpointSubType, info.ContentType), showTrackNumbers: false);
                            var vm = new RootSectionViewModel();
                            vm.Prepare(param);
                            sections.Add(vm);
                        }

                        disposeHandler.WhenNotDisposed(() => 
                        { 
                            resultCallback(sections); 
                        });
                    }, textProvider.Language);
                }
            });
        }

        private void FetchTabsFromEndpoint(Action<IReadOnlyList<ISectionViewModel>> resultCallback, CancellationToken cancellationToken)
        {
            Mvx.IoCProvider.Resolve<IWatchableThread>().ScheduleWhenNotDisposed(disposeHandler, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Unlike the sections path, this reads the endpoint field when the scheduled work
                // runs, so it uses whichever endpoint is current at that moment.
                if (endpoint != null)
                {
                    endpoint.FetchTabs(tabs =>
                    {
                        ConstructSectionsFromTabs(tabs, resultCallback, cancellationToken);
                    }, textProvider.Language);
                }
            });
        }

        private void ConstructSectionsFromTabs(IEnumerable<string> tabs, Action<IReadOnlyList<ISectionViewModel>> resultCallback, CancellationToken cancellationToken)
        {
            //Have to marshall this to the right thread before starting the task.
            disposeHandler.WhenNotDisposed(() =>
            {
                // The list is built on the thread pool. If the token is already cancelled, the
                // task never runs and the callback is never called. Tabs that fail to parse are
                // skipped.
                Task.Run(() =>
                {
                    var sections = new List<ISectionViewModel>();

                    foreach (var entry in tabs)
                    {
                        var info = ParseEntry(entry);
                        if (info != null)
                        {
                            var param = new RootSectionViewModelParams(SourceHandler, string.Empty, MediaEndpointId, info.Title, hideHeader: false, tagId: info.TagId, SectionContentTypeLookup.GetContentTypeForTag(endpointSubType, info.TagId, false), showTrackNumbers: false);
                            var vm = new RootSectionViewModel();
                            vm.Prepare(param);
                            sections.Add(vm);
                        }
                    }

                    disposeHandler.WhenNotDisposed(() =>
                    {
                        resultCallback(sections);
                    });
                }, cancellationToken);
            });
        }

        /// <summary>
        /// Parses "title,tagId". For example, "Albums,12" gives title Albums and tag 12, and
        /// "Albums,12,x" ignores the extra piece. "Albums" and "Albums,abc" both give null. Any
        /// exception, such as one from a null entry, is logged and also gives null.
        /// </summary>
        private TabInformation ParseEntry(string tabEntry)
        {
            var title = string.Empty;
            var tagId = 0u;

            try
            {
                var pieces = tabEntry.Split(',');
                if (pieces.Length > 1)
                {
                    title = pieces[0];

                    if (uint.TryParse(pieces[1], out tagId))
                    {
                        return new TabInformation(title, tagId);
                    }
                }
            }
            catch (Exception e)
            {
                log.With("FetchTabsSectionedViewModel", "ParseEntry").Write($"Failed to parse entry: {tabEntry}", e);
            }

            return null;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                // Disposal goes through the same WhenNotDisposed guard that the queued result
                // callbacks use.
                disposeHandler.WhenNotDisposed(() =>
                {
                    disposeHandler.Dispose();
                });

                SearchViewModel?.Dispose();
                SearchViewModel = null;
			}

			base.Dispose(disposing);
		}

        /// <summary>
        /// An immutable title and tag id pair produced by ParseEntry.
        /// </summary>
        private class TabInformation
        {
            public TabInformation(string title, uint tagId)
            {
                Title = title;
                TagId = tagId;
            }

            public string Title { get; }
            public uint TagId { get; }
        }
	}
}
