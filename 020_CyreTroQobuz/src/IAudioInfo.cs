/*
 * ReplayGain peak and gain values for a track, with explicit snake_case JSON names.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
	public interface IAudioInfo
	{
		[JsonProperty("replaygain_track_peak")]
		double ReplaygainTrackPeak { get; set; }

		[JsonProperty("replaygain_track_gain")]
		double ReplaygainTrackGain { get; set; }
	}
}
