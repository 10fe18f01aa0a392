/*
 * Persists the account part of the state in application settings with the tokens stored encrypted,
 * and rebuilds it on read. Writing encrypts each non-null token with the key pair's public key,
 * Base64-encodes it and saves the whole account under one key. Reading reverses this with the
 * private key. Each token fails independently: a token that cannot be encrypted or decrypted is
 * logged and becomes null while the profile fields are kept. The file also declares the immutable
 * AccountState, LinnAccountState and CloudAssociationState types that the reducer rebuilds on
 * every change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.DeviceAssociation;
using bravarex.Core.Settings.Application;

namespace bravarex.Core.Account.Store
{
    /// <summary>
    /// The stored shape of the account. SetLinnAccountState passes Base64 ciphertext as the token
    /// arguments, so the base token properties and the Encrypted copies hold the same ciphertext.
    /// GetLinnAccountState reads only the Encrypted copies.
    /// </summary>
    internal class SettingsLinnAccountState : LinnAccountState
    {
        public SettingsLinnAccountState(string name, string email, string countryCode, string areaCode, string accessToken, string refreshToken, bool isStaffAccount) : base(name, email, countryCode, areaCode, accessToken, refreshToken, isStaffAccount)
        {
            EncryptedAccessToken = accessToken;
            EncryptedRefreshToken = refreshToken;
        }

        public string EncryptedAccessToken { get; set; }
        public string EncryptedRefreshToken { get; set; }
    }
    
    internal class AccountSettings : IAccountSettings, IFallbackSettings<AccountState>
    {
        /// <summary>
        /// Key of the single settings entry that holds the whole account.
        /// </summary>
        private const string kLinnAccount = "LinnAccount";
        private readonly ILog log;
        /// <summary>
        /// Every encrypt and decrypt reads .Result, which blocks until the key pair is available. A
        /// faulted task throws inside the surrounding try and is logged like any other failure.
        /// </summary>
        private readonly Task<IKeyPair> keyPairTask;
        private readonly evtaFen.ISettings settings;
        
        public AccountSettings(evtaFen.ISettings settings, ILog log, Task<IKeyPair> keyPairTask)
        {
            this.log = log;
            this.keyPairTask = keyPairTask;
            this.settings = settings;
        }

        public LinnAccountState LinnAccount
        {
            get => GetLinnAccountState();
            set => SetLinnAccountState(value);
        }

        /// <summary>
        /// Restores only the account. Associations and enabled features start empty.
        /// </summary>
        public AccountState ToState()
        {
            return new AccountState(LinnAccount);
        }

        private LinnAccountState GetLinnAccountState()
        {
            // With no saved entry, an empty LinnAccountState (empty strings, not staff) is
            // returned.
            var savedState = settings.GetValueOrDefault<SettingsLinnAccountState>(kLinnAccount, null);
            var accountState = new LinnAccountState();
            
            if (savedState != null)
            {
                var encryptedAccessToken = savedState.EncryptedAccessToken;
                string? decryptedAccessToken = null;
                
                var encryptedRefreshToken = savedState.EncryptedRefreshToken;
                string? decryptedRefreshToken = null;

                if (encryptedAccessToken != null)
                {
                    try
                    {
                        // The stored value is Base64-decoded and then decrypted with the private
                        // key. Bad Base64 or a mismatched key is logged, and the access token
                        // stays null.
                        decryptedAccessToken = EncryptionHelpers.RsaDecryptBytes(keyPairTask.Result.PrivateKey,
                            Convert.FromBase64String(encryptedAccessToken));
                    }
                    catch (Exception e)
                    {
                        log.With(GetType().Name, nameof(GetLinnAccountState)).Write("Failed to decrypt Northwind Account access token", e);
                    }
                }
                
                if (encryptedRefreshToken != null)
                {
                    try
                    {
                        decryptedRefreshToken = EncryptionHelpers.RsaDecryptBytes(keyPairTask.Result.PrivateKey,
                            Convert.FromBase64String(encryptedRefreshToken));
                    }
                    catch (Exception e)
                    {
                        log.With(GetType().Name, nameof(GetLinnAccountState)).Write("Failed to decrypt Northwind Account refresh token", e);
                    }
                }

                // Profile fields come back as stored. Each token is either its decrypted value or
                // null, independently of the other token.
                accountState = new LinnAccountState(savedState.Name, savedState.Email, savedState.CountryCode, savedState.AreaCode, decryptedAccessToken, decryptedRefreshToken, savedState.IsStaffAccount);
            }

            return accountState;
        }

        private void SetLinnAccountState(LinnAccountState stateToSave)
        {
            SettingsLinnAccountState? savedState = null;
            string? encryptedAccessToken = null;
            string? encryptedRefreshToken = null;

            // A null token is saved as null. An empty string is not null, so the empty tokens of a
            // logged-out LinnAccountState are still encrypted.
            if (stateToSave.AccessToken == null)
            {
                log.With(GetType().Name, nameof(SetLinnAccountState)).Write("State to save has no access token present. Not encrypting...");
            }
            else
            {
                try
                {
                    // Encrypted with the public key and Base64-encoded for storage. If this fails,
                    // null is saved, and the next read returns a null access token.
                    encryptedAccessToken = Convert.ToBase64String(EncryptionHelpers.RsaEncryptString(keyPairTask.Result.PublicKey, stateToSave.AccessToken));
                }
                catch (Exception e)
                {
                    log.With(GetType().Name, nameof(SetLinnAccountState)).Write("Failed to encrypt the access token.", e);
                }
            }

            if (stateToSave.RefreshToken == null)
            {
                log.With(GetType().Name, nameof(SetLinnAccountState)).Write("State to save has no refresh token present. Not encrypting...");
            }
            else
            {
                try
                {
                    encryptedRefreshToken = Convert.ToBase64String(EncryptionHelpers.RsaEncryptString(keyPairTask.Result.PublicKey, stateToSave.RefreshToken));
                }
                catch (Exception e)
                {
                    log.With(GetType().Name, nameof(SetLinnAccountState)).Write("Failed to encrypt the refresh token.", e);
                }
            }

            savedState = new SettingsLinnAccountState(stateToSave.Name, stateToSave.Email, stateToSave.CountryCode, stateToSave.AreaCode, encryptedAccessToken, encryptedRefreshToken, stateToSave.IsStaffAccount);

            // Overwrites the whole entry on every call. No previous value is merged in.
            settings.AddOrUpdateValue(kLinnAccount, savedState);
        }
    }
    
    public class AccountState
    {
        public AccountState()
            : this(new LinnAccountState(), new Dictionary<string, CloudAssociationState>(0), Array.Empty<string>())
        {
        }
        
        public AccountState(LinnAccountState linnAccount)
            : this(linnAccount, new Dictionary<string, CloudAssociationState>(0), Array.Empty<string>())
        {
        }
        
        [Newtonsoft.Json.JsonConstructor]
        public AccountState(LinnAccountState linnAccount, IDictionary<string, CloudAssociationState> cloudAssociations, IReadOnlyList<string> cloudEnabledFeatures)
        {
            LinnAccount = linnAccount;
            CloudAssociations = cloudAssociations;
            // Null features become an empty array, so CloudEnabledFeatures is never null. The
            // associations argument is stored exactly as passed.
            CloudEnabledFeatures = cloudEnabledFeatures ?? Array.Empty<string>();
        }

        public LinnAccountState LinnAccount { get; }

        public IDictionary<string, CloudAssociationState> CloudAssociations { get; }

        public IReadOnlyList<string> CloudEnabledFeatures { get; }
    }

    public class AccountStateBase
    {
        public AccountStateBase(string email, string accessToken, string refreshToken, bool isStaffAccount)
        {
            Email = email;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            IsStaffAccount = isStaffAccount;
        }

        /// <summary>
        /// Json.NET writes this property and both tokens through the attached converter types
        /// instead of as plain strings.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(bravarex.Core.Support.JsonConverters.ObfuscateUsernameJsonConverter))]
        public string? Email { get; }

        [Newtonsoft.Json.JsonConverter(typeof(bravarex.Core.Support.JsonConverters.ObfuscatePasswordJsonConverter))]
        public string? AccessToken { get; }

        [Newtonsoft.Json.JsonConverter(typeof(bravarex.Core.Support.JsonConverters.ObfuscatePasswordJsonConverter))]
        public string? RefreshToken { get; }

        public bool IsStaffAccount { get; }
    }

    public class LinnAccountState : AccountStateBase
    {
        /// <summary>
        /// All strings are empty and the account is not staff. The reducer uses this for logout and
        /// for the feature-driven logout.
        /// </summary>
        public LinnAccountState() : base(string.Empty, string.Empty, string.Empty, false)
        {
            Name = string.Empty;
            CountryCode = string.Empty;
            AreaCode = string.Empty;
        }

        [Newtonsoft.Json.JsonConstructor]
        public LinnAccountState(string name, string? email, string countryCode, string? areaCode, string? accessToken, string? refreshToken, bool isStaffAccount) : base(email, accessToken, refreshToken, isStaffAccount)
        {
            Name = name;
            CountryCode = countryCode;
            AreaCode = areaCode;
        }

        public string? Name { get; }
        public string? CountryCode { get; }
        public string? AreaCode { get; }
    }
    
    public class CloudAssociationState
    {
        /// <summary>
        /// Immutable. The reducer builds a replacement object for every field change and stores it
        /// under the same Id.
        /// </summary>
        [Newtonsoft.Json.JsonConstructorAttribute]
        public CloudAssociationState(string id, string? name, string? imageUrl, ECloudAssociationState deviceState, bool inProgress, bool hadError, string? room)
        {
            Id = id;
            Name = name;
            ImageUrl = imageUrl;
            DeviceState = deviceState;
            InProgress = inProgress;
            HadError = hadError;
            Room = room;
        }
        
        public string Id { get; }
        
        public string? Name { get; }

        public string? ImageUrl { get; }
        
        public ECloudAssociationState DeviceState { get; }
        
        public bool InProgress { get; }
        
        public bool HadError { get; }

        public string? Room { get; }
    }
}
