using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    public static class SourceExtensions
    {
        private const string kRoonSystemName = "Roon";

        public const String kSourceTypePlaylist = "Playlist";
        public const String kSourceTypeRadio = "Radio";
        public const String kSourceTypeUPnPAV = "UpnpAv";
        public const String kSourceTypeNetAux = "NetAux";
        public const String kSourceTypeSpotify = "Spotify";
        public const String kSourceTypeReceiver = "Receiver";
        public const String kSourceTypeSingle = "Single";
        public const String kSourceTypePins = "Pins";
        public const String kSourceTypeScd = "Scd";
        public const String kSourceTypeDisc = "Disc";
        public const String kSourceTypePrivate = "Private";

        public const String kSourceTypeDigital = "Digital";
        public const String kSourceTypeAnalog = "Analog";

        public const String kDefaultPhonoName = "PHONO";
        public const String kDefaultFrontAuxName = "FRONT AUX";
        public const String kDefaultAnalogAuxName = "ANALOG AUX";
        public const String kDefaultAnalogKnektName = "ANALOG KNEKT";
        public const String kDefaultHdmiArcName = "HDMI ARC";
        public const String kDefaultHdmiName = "HDMI";
        public const String kDefaultAnalogName = "ANALOG";
        public const String kDefaultSpdifName = "SPDIF";
        public const String kDefaultTosLinkName = "TOSLINK";
        public const String kDefaultBalancedName = "BALANCED";
        public const String kDefaultExaktName = "EXAKT";

        // These (previously internal only) sources need to remain as receivers
        // for provider parts of InfoProvider to function when these sources are playing
        private static readonly HashSet<string> internalSourceTypes = new HashSet<string>
        {
            kSourceTypePlaylist,
            kSourceTypeRadio,
            kSourceTypeUPnPAV,
            kSourceTypeNetAux,
            kSourceTypeSpotify,
            kSourceTypeReceiver,
            kSourceTypeSingle,
            kSourceTypePins,
            kSourceTypeScd,
            kSourceTypePrivate,
        };

        /// <summary>
        /// Default names held in upper case to match the upper-cased name built in
        /// IsSourceConfigured; these never carry a number suffix.
        /// </summary>
        private static readonly HashSet<string> nonNumberedSources = new HashSet<string>
        {
            kDefaultPhonoName.ToUpperInvariant(),
            kDefaultFrontAuxName.ToUpperInvariant(),
            kDefaultAnalogAuxName.ToUpperInvariant(),
            kDefaultAnalogKnektName.ToUpperInvariant(),
            kDefaultHdmiArcName.ToUpperInvariant(),
        };

        public static bool IsExternal(this ITopologySource source)
        {
            // A null source counts as not external rather than throwing.
            return source != null && IsSourceExternal(source.Type);
        }

        public static bool IsSourceExternal(string sourceType)
        {
            // Any type not in the internal set is external, including Disc and unknown or future
            // types.
            return !internalSourceTypes.Contains(sourceType);
        }

        public static bool IsPlaylistSource(this ITopologySource source)
        {
            return source != null && IsPlaylistSourceType(source.Type);
        }

        public static bool IsPlaylistSourceType(string sourceType)
        {
            return sourceType == kSourceTypePlaylist;
        }

        public static bool IsRadioSource(this ITopologySource source)
        {
            return source != null && IsRadioSourceType(source.Type);
        }

        public static bool IsRadioSourceType(string sourceType)
        {
            return sourceType == kSourceTypeRadio;
        }

        public static bool IsReceiverSource(this ITopologySource source)
        {
            return source != null && IsReceiverSourceType(source.Type);
        }

        public static bool IsReceiverSourceType(string sourceType)
        {
            return sourceType == kSourceTypeReceiver;
        }

        public static bool IsSingleSource(this ITopologySource source)
        {
            // Compares the type directly; the result matches IsSingleSourceType.
            return source != null && source.Type == kSourceTypeSingle;
        }

        public static bool IsSingleSourceType(string sourceType)
        {
            return sourceType == kSourceTypeSingle;
        }

        public static bool IsDiscSource(this ITopologySource source)
        {
            return source != null && IsDiscSourceType(source.Type);
        }

        public static bool IsDiscSourceType(string sourceType)
        {
            return sourceType == kSourceTypeDisc;
        }

        public static bool IsUPnPAVSource(this ITopologySource source)
        {
            return source != null && IsUPnPAVSourceType(source.Type);
        }

        public static bool IsUPnPAVSourceType(string sourceType)
        {
            return sourceType == kSourceTypeUPnPAV;
        }

        public static bool IsNetAuxSource(this ITopologySource source)
        {
            return source != null && IsNetAuxSourceType(source.Type);
        }

        public static bool IsNetAuxSourceType(string sourceType)
        {
            return sourceType == kSourceTypeNetAux;
        }

        public static bool IsSpotifySource(this ITopologySource source)
        {
            return source != null && IsSpotifySourceType(source.Type);
        }

        public static bool IsSpotifySourceType(string sourceType)
        {
            return sourceType == kSourceTypeSpotify;
        }

        public static bool IsPinsSource(this ITopologySource source)
        {
            return source != null && IsPinsSourceType(source.Type);
        }

        public static bool IsPinsSourceType(string sourceType)
        {
            return sourceType == kSourceTypePins;
        }

        public static bool IsRoonSource(this ITopologySource source)
        {
            // Matched on system name rather than type, and case-sensitively.
            return source != null && source.SystemName == kRoonSystemName;
        }

        /// <summary>
        /// Determine whether a source has been configured by the user.
        /// External sources are always regarded as having been configured.
        /// Internal (phono, digital etc.) sources are regarded as not having been configured when they are either not renamed or
        /// are renamed to the default name with a number.  In that case these names are only regarded as having been configured
        /// if the source with the default name has had a number appended and then named.
        /// Theoretically someone could go into the source menu on device1, switch to source1, name it "Digital 2" then navigate to
        /// device2, switch to source2 and name it "Digital 3" and the controller would regard this as having inserted a new source
        /// rather than having renamed an existing one.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsConfigured(this ITopologySource source)
        {
            return IsSourceConfigured(source.Name, source.SystemName);
        }

        public static bool IsSourceConfigured(string sourceName, string sourceSystemName)
        {
            var name = sourceName.ToUpperInvariant();
            // A system name, when present, decides alone; the name-pattern rules below are
            // skipped. For example name "roon" with system name "Roon" is not configured.
            if (!string.IsNullOrWhiteSpace(sourceSystemName))
            {
                // Some external sources do not allow their name to be edited.
                // In this case we cannot tell whether it has been configured, so we assume that
                // any non-default name (non-null system-name) means that it has been configured.
                return !string.Equals(sourceName, sourceSystemName, StringComparison.OrdinalIgnoreCase);
            }
            // Checked before the prefix tests so that "HDMI ARC", "ANALOG AUX" and "ANALOG KNEKT"
            // are not taken as HDMI or ANALOG plus a user suffix, which would report them
            // configured.
            if (nonNumberedSources.Contains(name))
            {
                return false;
            }
            // The order of these prefix tests matters only where one default name starts with
            // another; none of the remaining ones do.
            if (name.StartsWithNameOf(kDefaultHdmiName))
            {
                return HasNumberedSourceBeenNamed(name, kDefaultHdmiName);
            }
            if (name.StartsWithNameOf(kDefaultAnalogName))
            {
                return HasNumberedSourceBeenNamed(name, kDefaultAnalogName);
            }
            if (name.StartsWithNameOf(kDefaultSpdifName))
            {
                return HasNumberedSourceBeenNamed(name, kDefaultSpdifName);
            }
            if (name.StartsWithNameOf(kDefaultTosLinkName))
            {
                return HasNumberedSourceBeenNamed(name, kDefaultTosLinkName);
            }
            if (name.StartsWithNameOf(kDefaultBalancedName))
            {
                return HasNumberedSourceBeenNamed(name, kDefaultBalancedName);
            }
            if (name.StartsWithNameOf(kDefaultExaktName))
            {
                return HasNumberedSourceBeenNamed(name, kDefaultExaktName);
            }
            // This source is not one of the ones the user can configure using the onboard system,
            // so we cannot tell whether it has been configured, so we assume that any non-default name
            // means that it has been configured.
            return true;
        }

        private static bool StartsWithNameOf(this string sourceName, string defaultName)
        {
            // Case-insensitive, although callers already pass an upper-cased name.
            return sourceName.StartsWith(defaultName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only when the default name is followed by something other than an unsigned
        /// number. Examples: "HDMI" gives false, "HDMI2" and "HDMI 2" give false since
        /// uint.TryParse accepts leading spaces, "HDMI KITCHEN" gives true.
        /// </summary>
        private static bool HasNumberedSourceBeenNamed(string sourceName, string defaultName)
        {
            // An exact default name is unconfigured; this also avoids parsing an empty remainder.
            if (sourceName.Length == defaultName.Length)
            {
                return false;
            }
            return !uint.TryParse(sourceName.Substring(defaultName.Length), out uint _);
        }
    }
}
