/*
 * Turns an incoming URI's query string into app navigation. The query is split on '&', and each
 * option becomes a lowercased key and an unescaped value. A room option is dispatched to the store
 * first, on its own. After that, one navigation branch is chosen in a fixed order of precedence:
 * browse, search, tab, pin, then view=nowplaying. That branch's steps are queued on a
 * multi-navigation, which is completed only when a branch handled the request. Any exception on
 * the way, including one from a repeated key, is logged and swallowed, so the request is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bravarex.Core.ViewModels;
using meldaTo;

namespace bravarex.Core.Navigation;

internal class ExternalNavigationRequestHandler
{
    private readonly ILog log;
    private readonly Redux.IStore<AppState> store;
    private readonly INavigationService navigationService;
    private readonly IMainViewModel mainViewModel;
    private readonly Pins.IPinsManager pinsManager;

    public ExternalNavigationRequestHandler(Redux.IStore<AppState> store, INavigationService navigationService, IMainViewModel mainViewModel, Pins.IPinsManager pinsManager, ILog log)
    {
        this.store = store;
        this.navigationService = navigationService;
        this.mainViewModel = mainViewModel;
        this.pinsManager = pinsManager;

        this.log = log.With("ExternalNavigationRequestHandler", "ExternalNavigationRequestHandler");
    }

    /// <summary>
    /// Callers never see a failure; parsing and dispatch errors end up only in the log.
    /// </summary>
    public void HandleExternalNavigationRequest(Uri uri)
    {
        try
        {
            var queryOptions = SplitQueryString(uri);
            var parsedOptions = ParseQueryStringOptions(queryOptions);

            HandleExternalNavigationRequest(parsedOptions);
        }
        catch (Exception e)
        {
            log.Write(e.ToString());
        }
    }


    private IEnumerable<string> SplitQueryString(Uri uri)
    {
        // Splitting "?browse=abc&tab=Rooms" gives ["browse=abc", "tab=Rooms"]; an empty query
        // still yields one empty option, which parses to key "" with value "". Uri.Query throws
        // for a relative URI, which the caller's catch absorbs.
        var options = uri.Query
            ?.TrimStart('?')
            .Split('&');

        return options ?? Enumerable.Empty<string>();
    }

    /// <summary>
    /// ToDictionary throws on a repeated key, and keys are lowercased first, so "?tab=a&amp;TAB=b"
    /// fails as a whole and no option is applied.
    /// </summary>
    private IDictionary<string, string> ParseQueryStringOptions(IEnumerable<string> values) => values.ToDictionary(ParseOptionKey, ParseOptionValue);

    /// <summary>
    /// The key is the text before the first '=', or the whole option when it has none.
    /// </summary>
    private string ParseOptionKey(string option) => option.Contains('=') ? option.Split('=')[0].ToLowerInvariant() : option.ToLowerInvariant();

    /// <summary>
    /// The value is the text between the first and second '=', so "search=a=b" gives "a". It is
    /// percent-decoded, so "%20" becomes a space, while '+' is left as it is.
    /// </summary>
    private string ParseOptionValue(string option) => option.Contains('=') ? Uri.UnescapeDataString(option.Split('=')[1]) : string.Empty;

    private void HandleExternalNavigationRequest(IDictionary<string, string> options)
    {
        // Option names are lowercased so that they match the lowercased keys; the nameof-based
        // ones become "browse", "search" and "nowplaying".
        var tabOption = "tab".ToLowerInvariant();
        var roomOption = "room".ToLowerInvariant();
        var browseOption = nameof(Browse).ToLowerInvariant();
        var searchOption = nameof(Search).ToLowerInvariant();
        var pinOption = "pin".ToLowerInvariant();
        var tagOption = "tag".ToLowerInvariant();
        var nowPlayingOption = nameof(NowPlaying).ToLowerInvariant();
        var viewOption = "view".ToLowerInvariant();


        // The room is set even when no navigation branch applies, so "?room=x" alone changes the
        // room without navigating.
        if (options.ContainsKey(roomOption))
        {
            var setRoomAction = new House.Store.HouseSetCurrentRoom(options[roomOption]);
            store.Dispatch(setRoomAction);
        }

        var handledNavigation = false;
        // Nothing queued here reaches the store until Complete is called at the end.
        var multiNavigation = navigationService.StartMultiNavigation();

        // Only the first option present in this else-if chain is acted on; "?browse=a&tab=b"
        // ignores the tab.
        if (options.ContainsKey(browseOption))
        {
            handledNavigation = true;
            // The view resets to the Browse root and then navigates into the route segment given
            // as the browse value.
            multiNavigation.ChangeAppTab(nameof(Browse))
                .NavigateRoot(nameof(Browse))
                .NavigateInto(nameof(Browse), options[browseOption]);
        }
        else if (options.ContainsKey(searchOption))
        {
            handledNavigation = true;
            multiNavigation.ChangeAppTab(nameof(Search)).NavigateRoot(nameof(Search));

            var browseState = store.GetState().Browse;
            // Only tags from cached endpoints that are also in the configured endpoint list are
            // searchable.
            var availableTags = Search.ViewModels.Helpers.TagMap.SharedScope(
                    browseState.MediaEndpointCache
                        .Where(state => browseState.ConfiguredMediaEndpoints.Contains(state.Key))
                        .Select(state => state.Value))
                .ToList();

            if (availableTags.Any())
            {
                // When there is no tag option, or no tag matches it, the search falls back to the
                // first available tag.
                var searchTag = availableTags.First();

                if (options.ContainsKey(tagOption))
                {
                    var keyLookup = options[tagOption];
                    // Matching is a case-insensitive suffix test on FullName, and the first tag
                    // that ends with the given text wins.
                    var tag = availableTags.FirstOrDefault(t => t.FullName.EndsWith(keyLookup, StringComparison.InvariantCultureIgnoreCase));
                    if (tag != null)
                    {
                        searchTag = tag;
                    }
                }

                var setSearch = new Search.Store.SetSearchConfiguration(searchTag, options[searchOption.ToLowerInvariant()]);
                store.Dispatch(setSearch);
            }
            else
            {
                // The Search tab navigation still completes here, because handledNavigation was
                // already set.
                log.Write("Search: no available tags to search");
            }
        }
        else if (options.ContainsKey(tabOption))
        {
            // An unknown tab key leaves handledNavigation false, so nothing is dispatched,
            // although any room option has already been applied.
            if (mainViewModel.HasTabWithKey(options[tabOption]))
            {
                handledNavigation = true;
                multiNavigation.ChangeAppTab(options[tabOption]);
            }
            else
            {
                log.Write($"Tab key {options[tabOption]} not found.  Cannot change tab!");
            }
        }
        else if (options.ContainsKey(pinOption))
        {
            handledNavigation = true;
            // The pin branch opens the Rooms root, and the pin is then invoked for the current
            // room, which is read after any room action above has been dispatched.
            multiNavigation.ChangeAppTab("Rooms").NavigateRoot("Rooms");

            // attempt to invoke pin at index
            if (uint.TryParse(options[pinOption], out var pinIndex))
            {
                // The pin runs right away, before the queued Rooms navigation is dispatched by
                // Complete.
                pinsManager.InvokePinIndex(store.GetState().House.CurrentRoom, pinIndex);
            }
            else
            {
                log.Write("Pins: invalid index specified - should be numeric");
            }
        }
        else if (options.ContainsKey(viewOption) && options[viewOption].ToLowerInvariant() == nowPlayingOption)
        {
            handledNavigation = true;
            multiNavigation
                .NavigateTo(nameof(NowPlaying), "root");
        }

        // Complete runs only when a branch queued actions, which matches MultiNavigation's check
        // for an empty queue.
        if (handledNavigation)
        {
            multiNavigation.Complete();
        }
    }
}
