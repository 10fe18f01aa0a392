using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>A media library served over HTTP under the media-endpoint path.</summary>
    public interface IMediaEndpoint
    {
        string Id { get; }
        IWatchable<string> Name { get; }
        string Type { get; }
        string Info { get; }
        string Url { get; }
        string Artwork { get; }
        IEnumerable<string> Attributes { get; }
        IWatchable<bool> Enabled { get; }
        void HandleRequest(IHttpRequest aRequest, ILri aLri);
    }

    /// <summary>The library behind a MediaEndpoint: sessions, containers (total then alpha map) and reads.</summary>
    public interface IMediaEndpointHandler
    {
        string Id { get; }
        IWatchable<string> Name { get; }
        string Type { get; }
        string Info { get; }
        string Url { get; }
        string Artwork { get; }
        IEnumerable<string> Attributes { get; }
        IWatchable<bool> Enabled { get; }
        void HandleRequest(IHttpRequest aRequest, ILri aLri);
        string Create(string[] aLocale);
        string Tabs(string[] aLocale);
        void Destroy(string aSession);
        IEnumerable<uint> Browse(string aSession, string aId);
        IEnumerable<uint> List(string aSession, uint aTag);
        IEnumerable<uint> Link(string aSession, uint aTag, string aValue);
        IEnumerable<uint> Match(string aSession, uint aTag, string aValue);
        IEnumerable<uint> Search(string aSession, string aValue);
        Task<IEnumerable<IMediaDatum>> Read(string aSession, uint aIndex, uint aCount);
    }

    /// <summary>An endpoint's registration with the server: its path and its event ids.</summary>
    public interface IMediaEndpointRegistration : IDisposable
    {
        IEnumerable<string> Path { get; }
        void Update(string aId, uint aSequence);
        void Add(string aId, Action<string, int> aHandler);
        void Remove(string aId);
    }

    public enum EMediaEndpointSessionCapabilities
    {
        Sort,
        Filter
    }

    public enum EFetchByIdType
    {
        EFetchByIdArtist,
        EFetchByIdAlbum
    }

    /// <summary>A browsing session on a media endpoint. Each call replaces Snapshot and calls back on the watchable thread once it is ready.</summary>
    public interface IMediaEndpointSession : IDisposable
    {
        IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities { get; }
        IReadOnlyList<ITag> SortingOptions { get; }
        int MaxItemCountForSortingAndFiltering { get; }
        bool Sort(ITag tag);
        bool Filter(string query);
        Action<Exception> Error { set; }
        IWatchableSnapshot<IMediaDatum> Snapshot { get; }
        void Browse(IMediaDatum aDatum, Action aCallback, bool fromTrackCollector = false);
        void List(ITag aTag, Action aCallback);
        void Match(ITag aTag, string aValue, Action aCallback);
    }

    public interface IFetchByIdSupportingMediaEndpointSession : IMediaEndpointSession
    {
        Task<IMediaDatum> FetchById(EFetchByIdType type, string id);
    }

    /// <summary>A music library of the house (a media server).</summary>
    public interface IMusicEndpoint
    {
    }

    public interface ILocalisedTextProvider
    {
        string Language { get; }
        string Text(string key, string comment);
    }
}
