/*
 * Fetches the radio catalogue and the user's favourites over two REST APIs. Categories and channel
 * groups come as JSON files from the first API. Favourites come from the second, and Signed adds
 * the user id and session token to each of those requests. Channel queries fetch the whole channel
 * list and filter it in memory, so each call makes a new request, and GetFavouriteChannels makes
 * two requests in turn. A response with no data gives an empty list, not null, and Dispose
 * disposes both APIs it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CalmRadio
{
    /// <summary>
    /// The requests of the radio service: categories and channels from the API, the user's favourite
    /// channels from the player service (signed with the user and session token).
    /// </summary>
    public class CalmRadioClient : IDisposable
    {
        private readonly IRestApi iRestApi;
        private readonly IRestApi iRestApiFavourites;

        public CalmRadioClient(CalmRadioCredentials aCredentials, IRestApi aRestApi, IRestApi aRestApiFavourites, string aArtworkServer)
        {
            Credentials = aCredentials;
            iRestApi = aRestApi;
            iRestApiFavourites = aRestApiFavourites;
            ArtworkServer = aArtworkServer;
        }

        public CalmRadioCredentials Credentials { get; }

        public string ArtworkServer { get; }

        public async Task<ISnapshot<ICategory>> GetCategories(CancellationToken aToken)
        {
            var response = await iRestApi.Execute<List<Category>>(RestRequest.Get().WithUrl("categories.json"), aToken);
            return new ListSnapshot<ICategory>(response.Data ?? new List<Category>());
        }

        public async Task<ISnapshot<IChannel>> GetChannels(string aCategoryId, CancellationToken aToken)
        {
            var groups = await GetChannelGroups(aToken);
            // Groups match by exact category id. If several groups carry that id, their channels
            // are joined in response order; an unknown id gives an empty snapshot.
            return new ListSnapshot<IChannel>(groups.Where(g => g.Category == aCategoryId).SelectMany(g => g.Channels).ToList<IChannel>());
        }

        /// <summary>
        /// The user's favourite channels in the order of the favourites list; ids of unknown channels are skipped.
        /// </summary>
        public async Task<ISnapshot<IChannel>> GetFavouriteChannels(CancellationToken aToken)
        {
            var ids = await GetFavourites(aToken);
            var channels = (await GetChannelGroups(aToken)).SelectMany(g => g.Channels).ToList();
            // The result follows the order of the favourite ids, and each id is found by a linear
            // search. For example, ids [b, x, a] with channels a and b give [b, a], and x is
            // dropped. An id listed twice yields its channel twice.
            return new ListSnapshot<IChannel>(ids.Select(id => channels.FirstOrDefault(c => c.Id == id)).Where(c => c != null).ToList<IChannel>());
        }

        public async Task<IEnumerable<string>> GetFavourites(CancellationToken aToken)
        {
            var response = await iRestApiFavourites.Execute<List<string>>(Signed(RestRequest.Get().WithUrl("favourites")), aToken);
            return response.Data ?? new List<string>();
        }

        public Task AddFavourite(string aChannelId, CancellationToken aToken)
        {
            // The channel id is added to the query string of the POST after the signing
            // parameters, and the response body is not read.
            return iRestApiFavourites.Execute(Signed(RestRequest.Post().WithUrl("favourites/add")).AddQueryString("channel", aChannelId), aToken);
        }

        public Task RemoveFavourite(string aChannelId, CancellationToken aToken)
        {
            return iRestApiFavourites.Execute(Signed(RestRequest.Post().WithUrl("favourites/remove")).AddQueryString("channel", aChannelId), aToken);
        }

        private async Task<List<ChannelGroup>> GetChannelGroups(CancellationToken aToken)
        {
            var response = await iRestApi.Execute<List<ChannelGroup>>(RestRequest.Get().WithUrl("channels.json"), aToken);
            return response.Data ?? new List<ChannelGroup>();
        }

        private IRestRequest Signed(IRestRequest aRequest)
        {
            // Credentials is read on each call, so a change to its settable UserId or SessionId
            // applies to later requests.
            return aRequest.AddQueryString("user", Credentials.UserId).AddQueryString("token", Credentials.SessionId);
        }

        public void Dispose()
        {
            iRestApi.Dispose();
            iRestApiFavourites.Dispose();
        }
    }
}
