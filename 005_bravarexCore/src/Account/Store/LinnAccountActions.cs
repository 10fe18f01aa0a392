/*
 * Defines Redux actions for account sign-in state and for cloud feature toggles. Each action is an
 * immutable payload whose read-only properties are set only by its constructor. The empty classes
 * carry no data and act through their type alone.
 */
using Newtonsoft.Json;
using Redux;
using bravarex.Core.Support.JsonConverters;

namespace bravarex.Core.Account.Store
{
    class LinnAccountEmail : IAction
    {
        public LinnAccountEmail(string email)
        {
            Email = email;
        }

        /// <summary>
        /// When the action is serialized with Newtonsoft.Json, Email is written through this
        /// converter instead of the default string handling.
        /// </summary>
        [JsonConverter(typeof(ObfuscateUsernameJsonConverter))]
        public string Email { get; }
    }

    class LinnAccountIsStaff : IAction
    {
        public LinnAccountIsStaff(bool isStaffAccount)
        {
            IsStaffAccount = isStaffAccount;
        }

        public bool IsStaffAccount { get; }
    }

    class LinnAccountCountryCode : IAction
    {
        public LinnAccountCountryCode(string countryCode)
        {
            CountryCode = countryCode;
        }

        public string CountryCode { get; }
    }

    class LinnAccountAreaCode : IAction
    {
        public LinnAccountAreaCode(string areaCode)
        {
            AreaCode = areaCode;
        }

        public string AreaCode { get; }
    }

    /// <summary>
    /// This has the same two token fields as LinnAccountLogin. Because it is a separate type,
    /// handlers can tell a token update from a new login. Both properties are serialized through
    /// the same converter.
    /// </summary>
    class LinnAccountAccessToken : IAction
    {
        public LinnAccountAccessToken(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        [JsonConverter(typeof(ObfuscatePasswordJsonConverter))]
        public string AccessToken { get; }
        
        [JsonConverter(typeof(ObfuscatePasswordJsonConverter))]
        public string RefreshToken { get; }
    }
    
    class LinnAccountLogin : IAction
    {
        public LinnAccountLogin(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        [JsonConverter(typeof(ObfuscatePasswordJsonConverter))]
        public string AccessToken { get; }
        
        [JsonConverter(typeof(ObfuscatePasswordJsonConverter))]
        public string RefreshToken { get; }
    }

    /// <summary>
    /// Carries no payload, so handlers react only to its type.
    /// </summary>
    class LinnAccountDelete : IAction
    {
    }

    class LinnAccountLoginOnStartup : IAction
    {
    }

    class LinnAccountLogout : IAction
    {
    }

    class LinnAccountTryRenewToken : IAction
    {
    }

    /// <summary>
    /// Both optional flags default to false, so new CloudFeatureEnable(key) carries false for both
    /// the log-out and restart-prompt flags unless a caller sets them.
    /// </summary>
    class CloudFeatureEnable : IAction
    {
        public CloudFeatureEnable(string featureKey, bool shouldLogOutOfLinnAccount = false, bool showRestartPromptNotification = false)
        {
            FeatureKey = featureKey;
            ShouldLogOutOfLinnAccount = shouldLogOutOfLinnAccount;
            ShowRestartPromptNotification = showRestartPromptNotification;
        }

        public string FeatureKey { get;  }

        public bool ShouldLogOutOfLinnAccount { get;  }
        
        public bool ShowRestartPromptNotification { get;  }
    }

    /// <summary>
    /// Matches CloudFeatureEnable field for field, and handlers tell the two apart only by type.
    /// </summary>
    class CloudFeatureDisable : IAction
    {
        public CloudFeatureDisable(string featureKey, bool shouldLogOutOfLinnAccount = false, bool showRestartPromptNotification = false)
        {
            FeatureKey = featureKey;
            ShouldLogOutOfLinnAccount = shouldLogOutOfLinnAccount;
            ShowRestartPromptNotification = showRestartPromptNotification;
        }

        public string FeatureKey { get;  }

        public bool ShouldLogOutOfLinnAccount { get;  }
        
        public bool ShowRestartPromptNotification { get;  }
    }
}
