/*
 * Internal enums naming the variants of the play, favourite, playlist, info, pin, navigate and
 * discovery actions.
 */
namespace bravarex.Core.Common.ViewModels.Actions.Model
{
    internal enum EPlayActionType { Now, Next, Later, FromHere }

    /// <summary>
    /// The favourite, info and pin kinds list None first, so their default value is None; the other
    /// kinds default to their first named option.
    /// </summary>
    internal enum EFavouriteActionType { None, Favourite, UnFavourite }

    internal enum EPlaylistActionType { AddTo, RemoveFrom, Delete, ModifyDetails }

    internal enum EInfoActionType { None, Track, Album, Playlist, Container, Radio, Show, Episode, Podcast, Artist, Mix }

    internal enum EPinActionType { None, Track, Album, Playlist, Radio, Show, Podcast, Input, Artist, Container }

    internal enum ENavigateActionType { Artist, Album, TrackRadio, ArtistRadio }

    internal enum EDiscoveryActionType { Artist, Album, Composer }
}
