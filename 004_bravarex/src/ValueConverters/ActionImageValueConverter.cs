/*
 * Maps an action identifier string to the Android drawable resource id of its icon. The input is
 * lower-cased before the switch, so matching ignores case: "Action.Pin" and "action.pin" both give
 * ic_action_pin. Several identifiers share one drawable; for example, the add and playlist-add
 * actions both return ic_action_add_circle. Any identifier not listed gets the warning icon rather
 * than an error.
 */
using System;

namespace bravarex.ValueConverters
{
    public static class ActionImageValueConverter
	{
        public static int Convert(string value)
		{
			// A null value throws here because ToLower is called on it. ToLower also uses the
			// current culture.
			switch (value.ToLower())
            {
                case "action.favourite.add":
					return Resource.Drawable.ic_action_favourite_add;
                case "action.favourite.remove":
					return Resource.Drawable.ic_action_favourite_remove;
                case "action.pin":
					return Resource.Drawable.ic_action_pin;
				case "action.play.now":
					return Resource.Drawable.ic_action_play_now;
				case "action.play.next":
					return Resource.Drawable.ic_action_play_next;
				case "action.play.later":
					return Resource.Drawable.ic_action_play_later;
				case "action.play.from.here":
					return Resource.Drawable.ic_action_play_from_here;
				case "action.addto":
					return Resource.Drawable.ic_action_add_circle;
				case "action.delete":
					return Resource.Drawable.ic_action_delete;
				case "action.explore":
					return Resource.Drawable.ic_action_explore;
				case "action.info":
					return Resource.Drawable.ic_action_info;
				case "action.remove":
					return Resource.Drawable.ic_action_remove;
				case "action.playlist.add":
					return Resource.Drawable.ic_action_add_circle;
				case "action.playlist.delete":
					return Resource.Drawable.ic_action_delete;
				case "action.navigate.album":
					return Resource.Drawable.ic_action_album;
				case "action.navigate.artsit":
					return Resource.Drawable.ic_action_radio_active;
				case "action.trackradio":
					return Resource.Drawable.ic_action_dot_radiowaves_left_and_right;
				case "action.artistradio":
					return Resource.Drawable.ic_action_dot_radiowaves_left_and_right;
				case "action.modify.details":
					return Resource.Drawable.ic_action_details;
				case "dot.radiowaves.left.and.right":
					return Resource.Drawable.ic_action_dot_radiowaves_left_and_right;
					//Spotify Album/Artist conversion
				case "smallcircle.fill.circle.fill":
					return Resource.Drawable.ic_action_album;
				case "person.crop.circle":
					return Resource.Drawable.ic_action_radio_active;
				// Unknown identifiers, including an empty string, end up here.
				default:
					return Resource.Drawable.ic_action_warning;
			}
		}
	}
}
