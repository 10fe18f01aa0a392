/*
 * Builds and reads back the URIs that identify browse-tree nodes under one root. Every Create
 * method funnels into CreateDatum, or CreateFloatingDatum for floating containers. These set
 * scheme "endpoint", the root id as host, a path of alternating key and value segments, and a
 * query holding "type" plus any extra parameters. Search, GetKeyId and GetDatumType take such a
 * URI apart: "type" and query parameters come from the query, and other keys from the path segment
 * after the key. Supports guards the reads and any parent passed in.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.MediaEndpoint.Support
{
	public class BrowseTreeSupport : IBrowseTreeSupport
	{
		private readonly string rootId;
		private readonly ITagManager tagManager;

		public BrowseTreeSupport(string rootId, ITagManager tagManager)
		{
			this.rootId = rootId;
			this.tagManager = tagManager;
		}

		/// <summary>
		/// sortable adds the Browse.Sortable tag beside the Playlist tag.
		/// </summary>
		public MediaDatum CreatePlaylist(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null, bool sortable = false)
		{
			return this.CreateDatum(parentContainer, EDatumType.Playlist, this.IdKeyName(EDatumType.Playlist), id, additionalParams,
				sortable ? new[] { this.tagManager.Playlist.Playlist, this.tagManager.Browse.Sortable } : new[] { this.tagManager.Playlist.Playlist });
		}

		public MediaDatum CreateAlbum(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.Album, this.IdKeyName(EDatumType.Album), id, additionalParams, this.tagManager.Audio.Album);
		}

		public MediaDatum CreateArtist(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.Artist, this.IdKeyName(EDatumType.Artist), id, additionalParams, this.tagManager.Audio.Artist, this.tagManager.Container.Title);
		}

		/// <summary>
		/// A track gets no tags: the params array reaches CreateDatum empty.
		/// </summary>
		public MediaDatum CreateTrack(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.Track, this.IdKeyName(EDatumType.Track), id, additionalParams);
		}

		public MediaDatum CreateRadioStation(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.RadioStation, this.IdKeyName(EDatumType.RadioStation), id, additionalParams, this.tagManager.Radio.Station);
		}

		public MediaDatum CreateRadioShow(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.RadioShow, this.IdKeyName(EDatumType.RadioShow), id, additionalParams, this.tagManager.Radio.Show);
		}

		public MediaDatum CreatePodcast(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.Podcast, this.IdKeyName(EDatumType.Podcast), id, additionalParams, this.tagManager.Audio.Podcast);
		}

		public MediaDatum CreateEpisode(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.Episode, this.IdKeyName(EDatumType.Episode), id, additionalParams, this.tagManager.Audio.Episode);
		}

		public MediaDatum CreateMix(IMediaDatum parentContainer, string id, Dictionary<string, string> additionalParams = null)
		{
			return this.CreateDatum(parentContainer, EDatumType.Mix, this.IdKeyName(EDatumType.Mix), id, additionalParams, this.tagManager.Audio.Mix);
		}

		/// <summary>
		/// Containers use a caller-chosen path key instead of IdKeyName, so GetKeyId refuses them.
		/// </summary>
		public MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, params ITag[] type)
		{
			return this.CreateContainer(parentContainer, pathKey, pathValue, null, type);
		}

		public MediaDatum CreateContainer(IMediaDatum parentContainer, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type)
		{
			return this.CreateDatum(parentContainer, EDatumType.Container, pathKey, pathValue, additionalParams, type);
		}

		public MediaDatum CreateFloatingContainer(IMediaDatum parentContainer, string pathKey, string pathValue, params ITag[] type)
		{
			return CreateFloatingContainer(parentContainer, pathKey, pathValue, null, type);
		}

		public MediaDatum CreateFloatingContainer(IMediaDatum parentContainer, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type)
		{
			return CreateFloatingDatum(parentContainer, EDatumType.Container, pathKey, pathValue, additionalParams, type);
		}

		public bool Supports(IMediaDatum mediaDatum)
		{
			return mediaDatum.Id != null && mediaDatum.Id.StartsWith(string.Format("endpoint://{0}", this.rootId));
		}

		public string Search(IMediaDatum mediaDatum, string pathKey, bool isQueryParam = false)
		{
			Do.Assert(this.Supports(mediaDatum));

			// "type" always lives in the query, so it is read there even when isQueryParam is
			// false, and a non-absolute Id yields an empty string. Other keys take the segment
			// after the first matching one: for segments [AlbumId, 42, TrackId, 7], "TrackId"
			// returns "7", and an absent or final key returns null.
			if (isQueryParam || pathKey == "type")
			{
				if (Uri.IsWellFormedUriString(mediaDatum.Id, UriKind.Absolute))
				{
					var uri = new Uri(mediaDatum.Id);
					// Substring(1) drops the leading '?' that Query includes.
					var query = Lri.ParseQuery(uri.Query.Substring(1));
					return query[pathKey];
				}
				else
					return string.Empty;
			}
			else
				return this.ParsePath(mediaDatum.Id)
					.SkipWhile(s => s != pathKey)
					.Skip(1)
					.FirstOrDefault();
		}

		public string GetKeyId(IMediaDatum datum)
		{
			Do.Assert(this.Supports(datum));
			// For an Album datum the key searched is "AlbumId".
			var type = this.GetDatumType(datum);
			Do.Assert(type != EDatumType.Container);
			return this.Search(datum, this.IdKeyName(type), false);
		}

		public EDatumType GetDatumType(IMediaDatum datum)
		{
			Do.Assert(this.Supports(datum));
			EDatumType datumType;
			// The "type=Album" written by CreateDatum parses back to EDatumType.Album.
			Do.Assert(Enum.TryParse(Search(datum, "type", false), out datumType));
			return datumType;
		}

		public string IdKeyName(EDatumType datumType)
		{
			// EDatumType.Track gives "TrackId"; the same name writes the path segment and reads it
			// back.
			return string.Format("{0}Id", datumType.ToString());
		}

		private MediaDatum CreateDatum(IMediaDatum parentDatum, EDatumType datumType, string pathKey, string pathValue, Dictionary<string, string> additionalParams, params ITag[] type)
		{
			Do.Assert(parentDatum == null || this.Supports(parentDatum));
			var builder = new UriBuilder("endpoint", this.rootId);
			IList<string> path = new List<string>();
			if (parentDatum != null)
			{
				// Only the parent's path is inherited; its query, with its type and extra
				// parameters, is not carried over.
				path = this.ParsePath(parentDatum.Id);
			}
			// Each key appears once per path, which keeps Search's first-match lookup unambiguous;
			// a null parent starts a top-level path.
			Do.Assert(!path.Contains(pathKey));
			path.Add(pathKey);
			path.Add(pathValue);
			// Example: parent path [AlbumId, 42] and CreateTrack with id "7" give
			// "AlbumId/42/TrackId/7" and query "type=Track".
			builder.Path = string.Join("/", path.ToArray());
			var query = new List<string>
			{
				string.Format("type={0}", datumType)
			};

			if (additionalParams != null)
			{
				foreach (var item in additionalParams)
				{
					// Keys and values are escaped, so an '&', '=', '#' or '%' inside them survives
					// the query being parsed back.
					query.Add(Uri.EscapeDataString(item.Key) + "=" + Uri.EscapeDataString(item.Value ?? string.Empty));
				}
			}
			builder.Query = string.Join("&", query);
			return new MediaDatum(builder.Uri.ToString(), type);
		}

		/// <summary>
		/// A floating datum does not inherit the parent's path: with or without a parent, its path is
		/// only its own key and value.
		/// </summary>
		private MediaDatum CreateFloatingDatum(IMediaDatum parentDatum, EDatumType datumType, string pathKey, string pathValue, Dictionary<string, string>additionalParams, params ITag[] type)
		{
			Do.Assert(parentDatum == null || this.Supports(parentDatum));
			// A null dictionary becomes an empty one so the query setter and the copy below
			// receive a dictionary.
			if (additionalParams == null)
			{
				additionalParams = new Dictionary<string, string>();
			}
			var builder = new UriBuilder("endpoint", this.rootId);
			IList<string> path = new List<string>();
			path.Add(pathKey);
			path.Add(pathValue);
			builder.Path = string.Join("/", path.ToArray());
			builder.SetQueryParameters(additionalParams);
			// "type" is added after any path-time parameters, to a copy, so the caller's dictionary
			// is left as it was and a "type" of the caller's gives way to the datum's.
			additionalParams = new Dictionary<string, string>(additionalParams) { ["type"] = datumType.ToString() };
			builder.SetQueryParameters(additionalParams);

			return new MediaDatum(builder.Uri.ToString(), type);
		}

		private IList<string> ParsePath(string datumUri)
		{
			// Cutting PathAndQuery at the first '?' keeps query parameters out of the segments;
			// the returned list is a fresh copy CreateDatum can append to.
			var uri = new Uri(datumUri);
			return new List<string>(Lri.ParsePath(uri.PathAndQuery.Split('?')[0]));
		}
	}
}
