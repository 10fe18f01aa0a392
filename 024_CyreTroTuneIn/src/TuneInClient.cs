/*
 * Builds each request from a directory link, runs it through the session and turns the typed reply
 * into snapshots or roots for the endpoint. Every reply passes through Get, which returns the
 * session's deserialized data, and then through Browse or List, which put an empty list in place
 * of a missing body and call Deserialize(this) on each item. Browse-shaped replies are sections
 * (Body) that may nest entries (Children); search filters those sections further. The client owns
 * its session and a cancellation source whose token callers use for their own requests, and
 * Dispose ends both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
    /// <summary>
    /// The requests of the TuneIn directory (browse, describe, search, presets, account) made through a
    /// session. Links the directory hands out are requested by path and query, relative to the base URI.
    /// </summary>
    public class TuneInClient : IDisposable
    {
        private readonly TuneInSession iSession;
        private readonly TuneInSessionOptions iOptions;
        /// <summary>
        /// Handed out through CancellationToken so work started with it stops when the client is
        /// disposed.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource = new CancellationTokenSource();

        public TuneInClient(TuneInSession aSession, TuneInSessionOptions aOptions)
        {
            iSession = aSession;
            iOptions = aOptions;
        }

        public TuneInSession Session { get { return iSession; } }

        public CancellationToken CancellationToken { get { return iCancellationTokenSource.Token; } }

        public Task<ISnapshot<IBody>> BrowseHome(CancellationToken aToken)
        {
            return BrowseIntoBody("Browse.ashx", aToken);
        }

        public async Task<ISnapshot<IBody>> BrowseIntoBody(string aLink, CancellationToken aToken)
        {
            return new ListSnapshot<IBody>(await Browse(aLink, aToken));
        }

        /// <summary>
        /// The entries nested in every section of the reply, in order.
        /// </summary>
        public async Task<ISnapshot<IChild>> BrowseIntoChild(string aLink, CancellationToken aToken)
        {
            var bodies = await Browse(aLink, aToken);
            // Sections whose Children is null are skipped rather than breaking SelectMany; an
            // empty reply gives an empty snapshot.
            return new ListSnapshot<IChild>(bodies.Where(b => b.Children != null).SelectMany(b => b.Children).ToList<IChild>());
        }

        /// <summary>
        /// The entries nested in the section of the reply whose key (or, lacking one, text) is aKey.
        /// </summary>
        public async Task<ISnapshot<IChild>> BrowseWithKey(string aLink, string aKey, CancellationToken aToken)
        {
            // The first matching section wins; with no match, or a match that has no children, the
            // snapshot is empty rather than null.
            var section = (await Browse(aLink, aToken)).FirstOrDefault(b => (b.Key ?? b.Text) == aKey);
            return new ListSnapshot<IChild>(section?.Children?.ToList<IChild>() ?? new List<IChild>());
        }

        public Task<ISnapshot<IBody>> UserPresets(CancellationToken aToken)
        {
            return BrowseIntoBody("Browse.ashx?c=presets", aToken);
        }

        public async Task<IRadioRoot> DescribeRadio(string aId, CancellationToken aToken)
        {
            var root = await Get<RadioRoot>(Request("Describe.ashx").AddQueryString("id", aId), aToken);
            // Deserialize hands the root this client, so its entries can make later requests
            // themselves; the endpoint asks a described station for its schedule this way.
            root.Deserialize(this);
            return root;
        }

        public async Task<IProgramRoot> DescribeProgram(string aId, CancellationToken aToken)
        {
            var root = await Get<ProgramRoot>(Request("Describe.ashx").AddQueryString("id", aId), aToken);
            root.Deserialize(this);
            return root;
        }

        public async Task<ISnapshot<ISchedule>> GetRadioSchedule(string aId, CancellationToken aToken)
        {
            return new ListSnapshot<ISchedule>(await List<Schedule>(Request("Browse.ashx").AddQueryString("c", "schedule").AddQueryString("id", aId), aToken));
        }

        public async Task<ISnapshot<ITopic>> GetProgramTopics(string aId, CancellationToken aToken)
        {
            return new ListSnapshot<ITopic>(await List<Topic>(Request("Browse.ashx").AddQueryString("c", "topics").AddQueryString("id", aId), aToken));
        }

        public Task<ISnapshot<IBody>> SearchStations(string aQuery, CancellationToken aToken)
        {
            return Search(aQuery, "types", "station", aToken);
        }

        public Task<ISnapshot<IBody>> SearchShows(string aQuery, CancellationToken aToken)
        {
            return Search(aQuery, "types", "program", aToken);
        }

        public Task<ISnapshot<IBody>> SearchByArtist(string aQuery, CancellationToken aToken)
        {
            return Search(aQuery, "c", "artist", aToken);
        }

        public async Task<ISnapshot<IFolder>> UserFolders(CancellationToken aToken)
        {
            return new ListSnapshot<IFolder>(await List<Folder>(Request("Preset.ashx").AddQueryString("c", "listFolders"), aToken));
        }

        /// <summary>
        /// Adds a station or show to the user's presets, into the given folder unless that is Folder.Empty.
        /// </summary>
        public Task AddUserPreset(string aFolderId, string aId, CancellationToken aToken)
        {
            var request = Request("Preset.ashx").AddQueryString("c", "add").AddQueryString("id", aId);
            // Only a folder id other than Folder.Empty adds folderId; otherwise the request
            // carries just the command and the item id.
            if (aFolderId != Folder.Empty)
                request.AddQueryString("folderId", aFolderId);
            return iSession.Execute(request, aToken, true);
        }

        public Task RemoveUserPreset(string aId, CancellationToken aToken)
        {
            return iSession.Execute(Request("Preset.ashx").AddQueryString("c", "remove").AddQueryString("id", aId), aToken, true);
        }

        /// <summary>
        /// Checks the session's user with aPassword; false when the service refuses them.
        /// </summary>
        public async Task<bool> VerifyPassword(string aPassword, CancellationToken aToken)
        {
            try
            {
                // The reply's content is ignored: getting through Get without an exception counts
                // as success.
                await Get<Response>(Request("Account.ashx").AddQueryString("c", "auth").AddQueryString("password", aPassword), aToken);
                return true;
            }
            catch (Exception e) when (e.GetBaseException() is RestAuthenticationError)
            {
                return false;
            }
        }

        private async Task<ISnapshot<IBody>> Search(string aQuery, string aFilterName, string aFilter, CancellationToken aToken)
        {
            var bodies = await Browse(Request("Search.ashx").AddQueryString("query", aQuery).AddQueryString(aFilterName, aFilter), aToken);
            // Entries that fail either check are dropped, so an all-invalid reply gives an empty
            // snapshot rather than an error.
            return new ListSnapshot<IBody>(bodies.Where(b => !b.IsInvalidSearchResult() && b.IsValid()).ToList<IBody>());
        }

        private Task<List<Body>> Browse(string aLink, CancellationToken aToken)
        {
            return Browse(Request(aLink), aToken);
        }

        private async Task<List<Body>> Browse(IRestRequest aRequest, CancellationToken aToken)
        {
            // A reply with no data or no Body becomes an empty list, so callers never get null
            // from here.
            var bodies = (await Get<Response>(aRequest, aToken))?.Body ?? new List<Body>();
            foreach (var body in bodies)
                body.Deserialize(this);
            return bodies;
        }

        private async Task<List<T>> List<T>(IRestRequest aRequest, CancellationToken aToken) where T : IDeserializable<TuneInClient>
        {
            // Same fallback as Browse, for replies whose Body holds a single kind of item.
            var items = (await Get<ExactResponse<T>>(aRequest, aToken))?.Body ?? new List<T>();
            foreach (var item in items)
                item.Deserialize(this);
            return items;
        }

        private async Task<T> Get<T>(IRestRequest aRequest, CancellationToken aToken)
        {
            // Returns only the deserialized Data of the session's response; it may be null, which
            // Browse and List allow for.
            return (await iSession.Execute<T>(aRequest, aToken)).Data;
        }

        /// <summary>
        /// A link of the directory (absolute, or relative to the base URI) as a request relative to the base URI.
        /// </summary>
        private IRestRequest Request(string aLink)
        {
            Uri uri;
            if (Uri.TryCreate(aLink, UriKind.Absolute, out uri))
                aLink = uri.PathAndQuery.TrimStart('/');
            return RestRequest.Get().WithUrl(aLink);
        }

        public void Dispose()
        {
            // Cancelling first stops requests that use the token before the session they run on is
            // disposed.
            iCancellationTokenSource.Cancel();
            iCancellationTokenSource.Dispose();
            iSession.Dispose();
        }
    }
}
