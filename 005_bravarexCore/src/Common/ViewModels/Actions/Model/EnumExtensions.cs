/*
 * Turns action-type enum values into strings of the form EnumTypeName.MemberName. Each
 * ToActionType overload looks up the member name with Enum.GetName against a cached Type and
 * passes it to FriendlyEnumString to build the result.
 */
using System;

namespace bravarex.Core.Common.ViewModels.Actions.Model
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// Cached once per enum type and shared by the matching overload below.
        /// </summary>
        private static readonly Type kPinActionType = typeof(EPinActionType);
        private static readonly Type kPlayActionType = typeof(EPlayActionType);
        private static readonly Type kInfoActionType = typeof(EInfoActionType);
        private static readonly Type kPlaylistActionType = typeof(EPlaylistActionType);
        private static readonly Type kDiscoveryActionType = typeof(EDiscoveryActionType);
        private static readonly Type kFavouriteActionType = typeof(EFavouriteActionType);
        private static readonly Type kNavigateActionType = typeof(ENavigateActionType);

        public static string ToActionType(this EPlayActionType playAction)
        {
            // Enum.GetName returns null for a value not defined in the enum, and concatenation
            // turns that null into an empty string, giving a result with a bare trailing dot such
            // as "EPlayActionType.".
            return kPlayActionType.FriendlyEnumString(Enum.GetName(kPlayActionType, playAction));
        }

        public static string ToActionType(this EFavouriteActionType favouriteAction)
        {
            return kFavouriteActionType.FriendlyEnumString(Enum.GetName(kFavouriteActionType, favouriteAction));
        }

        public static string ToActionType(this EInfoActionType infoAction)
        {
            return kInfoActionType.FriendlyEnumString(Enum.GetName(kInfoActionType, infoAction));
        }

        public static string ToActionType(this EPinActionType pinAction)
        {
            return kPinActionType.FriendlyEnumString(Enum.GetName(kPinActionType, pinAction));
        }

        public static string ToActionType(this EDiscoveryActionType discoveryAction)
        {
            return kDiscoveryActionType.FriendlyEnumString(Enum.GetName(kDiscoveryActionType, discoveryAction));
        }

        public static string ToActionType(this EPlaylistActionType playlistAction)
        {
            return kPlaylistActionType.FriendlyEnumString(Enum.GetName(kPlaylistActionType, playlistAction));
        }
        
        public static string ToActionType(this ENavigateActionType navigateAction)
        {
            return kNavigateActionType.FriendlyEnumString(Enum.GetName(kNavigateActionType, navigateAction));
        }

        /**
         * This allows us to use an enum as a key, to perform things like localisation, whilst
         * still providing a useful string to the client.
         */
        public static string FriendlyEnumString(this Type enumType, string enumName)
        {
            // Only the type's simple Name is used, without its namespace: a member M of
            // EPlayActionType yields EPlayActionType.M.
            return enumType.Name + "." + enumName;
        }
    }
}
