/*
 * Holds login settings for four services, each as the same six members: a default-credentials
 * flag, a username and a password. Each of the three values has a setter and an IWatchable getter.
 * Because every group follows this pattern, adding a service means adding and implementing all six
 * members.
 */
using CyreTro.Os.App;

namespace StreamingService
{
    public interface IStreamingServiceCredentials
    {
        void SetTidalDefaultCredentials(bool value);
        IWatchable<bool> TidalDefaultCredentials { get; }
        void SetTidalUsername(string value);
        IWatchable<string> TidalUsername { get; }
        void SetTidalPassword(string value);
        IWatchable<string> TidalPassword { get; }

        void SetQobuzDefaultCredentials(bool value);
        IWatchable<bool> QobuzDefaultCredentials { get; }
        void SetQobuzUsername(string value);
        IWatchable<string> QobuzUsername { get; }
        void SetQobuzPassword(string value);
        IWatchable<string> QobuzPassword { get; }

        void SetTuneInDefaultCredentials(bool value);
        IWatchable<bool> TuneInDefaultCredentials { get; }
        void SetTuneInUsername(string value);
        IWatchable<string> TuneInUsername { get; }
        void SetTuneInPassword(string value);
        IWatchable<string> TuneInPassword { get; }

        void SetCalmRadioDefaultCredentials(bool value);
        IWatchable<bool> CalmRadioDefaultCredentials { get; }
        void SetCalmRadioUsername(string value);
        IWatchable<string> CalmRadioUsername { get; }
        void SetCalmRadioPassword(string value);
        IWatchable<string> CalmRadioPassword { get; }
    }
}
