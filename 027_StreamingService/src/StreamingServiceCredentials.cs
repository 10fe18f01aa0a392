/*
 * Holds the login state for four services (Tidal, Qobuz, TuneIn, CalmRadio) as watchables that
 * other code can observe. Each service has a "use default credentials" flag, a username and a
 * password. The constructor seeds the flags and usernames from settings. The setters push a new
 * value into the watchable, and for flags and usernames they write it back to settings only when
 * the watchable's Update returns true. Passwords live only in memory: they start empty and are
 * never saved. CreateDefaultSettings supplies the initial setting values. Dispose releases all
 * twelve watchables.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace StreamingService
{
    public class StreamingServiceCredentials : IStreamingServiceCredentials, IDisposable
    {
        /// <summary>
        /// Each key constant serves two purposes: it is the settings key, and it is the name given
        /// to the matching watchable.
        /// </summary>
        public const string kTidalDefaultCredentials = "tidalDefaultCredentials";
        public const string kTidalUsername = "tidalUsername";
        public const string kTidalPassword = "tidalPassword";

        public const string kQobuzDefaultCredentials = "qobuzDefaultCredentials";
        public const string kQobuzUsername = "qobuzUsername";
        public const string kQobuzPassword = "qobuzPassword";

        public const string kTuneInDefaultCredentials = "tuneInDefaultCredentials";
        public const string kTuneInUsername = "tuneInUsername";
        public const string kTuneInPassword = "tuneInPassword";

        public const string kCalmRadioDefaultCredentials = "calmRadioDefaultCredentials";
        public const string kCalmRadioUsername = "calmRadioUsername";
        public const string kCalmRadioPassword = "calmRadioPassword";

        // Tidal
        private readonly Watchable<bool> tidalDefaultCredentials;
        /// <summary>
        /// The username and password watchables for each service follow the same pattern as
        /// Tidal's. Only the username is backed by a setting.
        /// </summary>
        private readonly Watchable<string> tidalUsername;
        private readonly Watchable<string> tidalPassword;

        // Qobuz
        private readonly Watchable<bool> qobuzDefaultCredentials;
        private readonly Watchable<string> qobuzUsername;
        private readonly Watchable<string> qobuzPassword;

        // TuneIn
        private readonly Watchable<bool> tuneInDefaultCredentials;
        private readonly Watchable<string> tuneinUsername;
        private readonly Watchable<string> tuneinPassword;

        // CalmRadio
        private readonly Watchable<bool> calmRadioDefaultCredentials;
        private readonly Watchable<string> calmRadioUsername;
        private readonly Watchable<string> calmRadioPassword;

        // Settings
        private readonly ISettings settings;

        // Settings Helpers
        private readonly Action<string, string> saveSetting;

        /// <summary>
        /// The thread is passed to every watchable, so their changes are raised on that thread. The
        /// settings must already contain the flag and username keys, which CreateDefaultSettings
        /// provides.
        /// </summary>
        public StreamingServiceCredentials(IWatchableThread thread, IWriteableSettings settings)
        {
            // Settings - Internal
            this.settings = settings;
            // The delegate captures the writeable settings, because the stored field only exposes
            // read access through ISettings.
            saveSetting = (k, v) => settings.Set(k, v);

            // Tidal
            var tidalDefCredsValIsTrue = settings[kTidalDefaultCredentials] == "true";
            // The comparison is an exact, case-sensitive string match. A stored "true" gives true,
            // while "True", "false" or an empty value all give false.
            tidalDefaultCredentials = new Watchable<bool>(thread, kTidalDefaultCredentials, tidalDefCredsValIsTrue);
            tidalUsername = new Watchable<string>(thread, kTidalUsername, this.settings[kTidalUsername]);
            // Passwords are never read from settings, so after a restart they are empty until a
            // setter supplies them again.
            tidalPassword = new Watchable<string>(thread, kTidalPassword, string.Empty);

            // Qobuz
            var qobuzDefCredsValIsTrue = settings[kQobuzDefaultCredentials] == "true";
            qobuzDefaultCredentials = new Watchable<bool>(thread, kQobuzDefaultCredentials, qobuzDefCredsValIsTrue);
            qobuzUsername = new Watchable<string>(thread, kQobuzUsername, settings[kQobuzUsername]);
            qobuzPassword = new Watchable<string>(thread, kQobuzPassword, string.Empty);

            // TuneIn
            var tuneinDefCredsValIsTrue = settings[kTuneInDefaultCredentials] == "true";
            tuneInDefaultCredentials = new Watchable<bool>(thread, kTuneInDefaultCredentials, tuneinDefCredsValIsTrue);
            tuneinUsername = new Watchable<string>(thread, kTuneInUsername, settings[kTuneInUsername]);
            tuneinPassword = new Watchable<string>(thread, kTuneInPassword, string.Empty);

            // CalmRadio
            var calmRadioDefCredsValIsTrue = settings[kCalmRadioDefaultCredentials] == "true";
            calmRadioDefaultCredentials = new Watchable<bool>(thread, kCalmRadioDefaultCredentials, calmRadioDefCredsValIsTrue);
            calmRadioUsername = new Watchable<string>(thread, kCalmRadioUsername, settings[kCalmRadioUsername]);
            calmRadioPassword = new Watchable<string>(thread, kCalmRadioPassword, string.Empty);
        }

        // Tidal
        public void SetTidalDefaultCredentials(bool value)
        {
            // The setting is written only when Update returns true, so the stored value tracks the
            // watchable instead of being rewritten on every call.
            if (tidalDefaultCredentials.Update(value))
            {
                // Booleans are stored as the lowercase strings "true" and "false", which is the
                // form the constructor compares against.
                saveSetting(kTidalDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetTidalUsername(string value)
        {
            if (tidalUsername.Update(value))
            {
                saveSetting(kTidalUsername, value);
            }
        }

        /// <summary>
        /// This only updates the in-memory watchable. No setting is written, matching the
        /// constructor, which never loads a password.
        /// </summary>
        public void SetTidalPassword(string value)
        {
            tidalPassword.Update(value);
        }


        // Qobuz
        public void SetQobuzDefaultCredentials(bool value)
        {
            if (qobuzDefaultCredentials.Update(value))
            {
                saveSetting(kQobuzDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetQobuzUsername(string value)
        {
            if (qobuzUsername.Update(value))
            {
                saveSetting(kQobuzUsername, value);
            }
        }

        public void SetQobuzPassword(string value)
        {
            qobuzPassword.Update(value);
        }

        // TuneIn
        public void SetTuneInDefaultCredentials(bool value)
        {
            if (tuneInDefaultCredentials.Update(value))
            {
                saveSetting(kTuneInDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetTuneInUsername(string value)
        {
            if (tuneinUsername.Update(value))
            {
                saveSetting(kTuneInUsername, value);
            }
        }

        public void SetTuneInPassword(string value)
        {
            tuneinPassword.Update(value);
        }


        // CalmRadio
        public void SetCalmRadioDefaultCredentials(bool value)
        {
            if (calmRadioDefaultCredentials.Update(value))
            {
                saveSetting(kCalmRadioDefaultCredentials, value ? "true" : "false");
            }
        }

        public void SetCalmRadioUsername(string value)
        {
            if (calmRadioUsername.Update(value))
            {
                saveSetting(kCalmRadioUsername, value);
            }
        }

        public void SetCalmRadioPassword(string value)
        {
            calmRadioPassword.Update(value);
        }

        // Getters
        public IWatchable<bool> TidalDefaultCredentials { get { return tidalDefaultCredentials; } }
        public IWatchable<string> TidalUsername { get { return tidalUsername; } }
        public IWatchable<string> TidalPassword { get { return tidalPassword; } }

        public IWatchable<bool> QobuzDefaultCredentials { get { return qobuzDefaultCredentials; } }
        public IWatchable<string> QobuzUsername { get { return qobuzUsername; } }
        public IWatchable<string> QobuzPassword { get { return qobuzPassword; } }

        public IWatchable<bool> TuneInDefaultCredentials { get { return tuneInDefaultCredentials; } }
        public IWatchable<string> TuneInUsername { get { return tuneinUsername; } }
        public IWatchable<string> TuneInPassword { get { return tuneinPassword; } }

        public IWatchable<bool> CalmRadioDefaultCredentials { get { return calmRadioDefaultCredentials; } }
        public IWatchable<string> CalmRadioUsername { get { return calmRadioUsername; } }
        public IWatchable<string> CalmRadioPassword { get { return calmRadioPassword; } }

        /// <summary>
        /// Gives initial values for the persisted keys: every default-credentials flag starts as
        /// "true" and every username as empty. Password keys are absent because passwords are never
        /// stored.
        /// </summary>
        public static IDictionary<string, string> CreateDefaultSettings()
        {
            return new Dictionary<string, string>
            {
                // Tidal
                { kTidalDefaultCredentials, "true" },
                { kTidalUsername, "" },

                // Qobuz
                { kQobuzDefaultCredentials, "true" },
                { kQobuzUsername, "" },

                // TuneIn
                { kTuneInDefaultCredentials, "true" },
                { kTuneInUsername, "" },

                // CalmRadio
                { kCalmRadioDefaultCredentials, "true" },
                { kCalmRadioUsername, "" },
            };
        }

        /// <summary>
        /// Disposes every watchable this object created. Observers holding the returned IWatchable
        /// references should not use them after this call.
        /// </summary>
        public void Dispose()
        {
            // Tidal
            tidalDefaultCredentials.Dispose();
            tidalUsername.Dispose();
            tidalPassword.Dispose();

            // Qobuz
            qobuzDefaultCredentials.Dispose();
            qobuzUsername.Dispose();
            qobuzPassword.Dispose();

            // TuneIn
            tuneInDefaultCredentials.Dispose();
            tuneinUsername.Dispose();
            tuneinPassword.Dispose();

            // CalmRadio
            calmRadioDefaultCredentials.Dispose();
            calmRadioUsername.Dispose();
            calmRadioPassword.Dispose();
        }
    }
}
