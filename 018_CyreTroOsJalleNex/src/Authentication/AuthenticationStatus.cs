/*
 * Holds one user's login state and tokens in settable properties and compares instances field by
 * field.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    // Login state and credentials; a new instance is the logged-out state.
    public class AuthenticationStatus : IAuthenticationStatus
    {
        public bool IsLoggedIn { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }
        public string BearerToken { get; set; }
        public string RefreshToken { get; set; }
        public bool IsStaffAccount { get; set; }

        public bool Equals(IAuthenticationStatus other)
        {
            // Strings compare by ordinal value; a null other gives false, and any
            // IAuthenticationStatus with the same six values counts as equal.
            return other != null && this.IsLoggedIn == other.IsLoggedIn && this.UserId == other.UserId && this.Email == other.Email &&
                this.BearerToken == other.BearerToken && this.RefreshToken == other.RefreshToken && this.IsStaffAccount == other.IsStaffAccount;
        }

        public override bool Equals(object obj) => this.Equals(obj as IAuthenticationStatus);

        /// <summary>
        /// Combines the same six values that Equals compares, so equal statuses hash alike;
        /// changing a property changes the hash.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(this.IsLoggedIn, this.UserId, this.Email, this.BearerToken, this.RefreshToken, this.IsStaffAccount);
    }
}
