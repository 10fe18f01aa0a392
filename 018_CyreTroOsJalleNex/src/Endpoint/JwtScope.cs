namespace CyreTro.Os.JalleNex.Endpoint
{
    // The scopes of the account's bearer tokens that the app asks for.
    public static class JwtScope
    {
        public const string kAssociationManagement = "associations";
        public const string kListPlaylists = "playlists.list";
        public const string kReadPlaylists = "playlists.read";
        public const string kModifyPlaylists = "playlists.modify";
        public const string kModifySessions = "sessions.modify";
    }
}
