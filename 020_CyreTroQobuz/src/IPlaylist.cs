/*
 * Read-only playlist data returned by playlist snapshots. QobuzPlaylistClient parses Id with
 * UInt32.Parse when deleting, so a numeric Id is expected there. Images come in three lists, and
 * the timestamps are unsigned longs.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IPlaylist
	{
		IPlaylistOwner PlaylistOwner { get; }
		uint UsersCount { get; }
		List<string> Images { get; }
		List<string> Images150 { get; }
		List<string> Images300 { get; }
		bool IsCollaborative { get; }
		string Description { get; }
		ulong CreatedAt { get; }
		uint Duration { get; }
		ulong UpdatedAt { get; }
		ulong PublishedFrom { get; }
		ulong PublishedTo { get; }
		List<IGenre> Genres { get; }
		uint NumberOfTracks { get; }
		ulong PublicAt { get; }
		string Name { get; }
		bool IsPublic { get; }
		string Id { get; }
		bool IsFeatured { get; }
		ITracks Tracks { get; }
		List<string> PlaylistHeaderImages { get; }
	}

	/// <summary>
	/// Playlist owner with a uint Id and a name.
	/// </summary>
	public interface IPlaylistOwner
	{
		uint Id { get; }
		string Name { get; }
	}
}
