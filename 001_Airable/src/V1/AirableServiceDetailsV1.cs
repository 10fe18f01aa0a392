// What a V1 root listing tells a client: its search and logout actions and the menu.
using System.Collections.Generic;
using System.Linq;
using Airable.V1.Objects;
using Action = Airable.V1.Commands.Action;

namespace Airable.V1
{
    public class AirableServiceDetailsV1
    {
        public const string kSearchItemId = "search";
        public const string kLogoutItemId = "logout";

        private AirableServiceDetailsV1(string logoutEndpoint, string searchEndpoint, IReadOnlyList<IAirableObject> rootBrowseTree)
        {
            LogoutEndpoint = logoutEndpoint;
            SearchEndpoint = searchEndpoint;
            RootBrowseTree = rootBrowseTree;
        }

        public string LogoutEndpoint { get; }
        public string SearchEndpoint { get; }

        /// <summary>
        /// V1 services are signed in as the device, so there is no user name.
        /// </summary>
        public string CurrentUsername => string.Empty;

        public IReadOnlyList<IAirableObject> RootBrowseTree { get; }

        /// <summary>
        /// The root's actions give the endpoints; every other entry is the menu.
        /// </summary>
        public static AirableServiceDetailsV1 FromListing(Listing listing)
        {
            var entries = listing.BrowseContent?.Entries ?? new IAirableObject[0];
            var actions = entries.OfType<Action>().ToList();
            return new AirableServiceDetailsV1(
                actions.FirstOrDefault(a => a.ItemId == kLogoutItemId)?.Url ?? string.Empty,
                actions.FirstOrDefault(a => a.ItemId == kSearchItemId)?.Url ?? string.Empty,
                entries.Where(e => !(e is Action)).ToList());
        }
    }
}
