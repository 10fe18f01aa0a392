/*
 * Holds the login options of a Deezer authentication reply: a login form, plus two message entries
 * for OAuth login and code login, each read from its own JSON field. The OAuth message's buttons
 * are where the login flow finds its URL.
 */
using Airable.V2.Objects;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Deezer.Objects
{
    public class Authentication : AirableObject
    {
        new private static class Fields
        {
            public const string LoginForm = "form";

            public const string OAuthLogin = "oauth";
            
            public const string CodeLogin = "code";
        }

        public const string kTypeString = "authentication";

        public Authentication( AirableObjectId id, Airable.V2.Objects.Form loginForm, 
                               Airable.V2.Objects.Message oauthLogin, Airable.V2.Objects.Message codeLogin ) 
            : base( id )
        {
            LoginForm = loginForm;
            OAuthLogin = oauthLogin;
            CodeLogin = codeLogin;
        }


        public Airable.V2.Objects.Form LoginForm { get; }
        public Airable.V2.Objects.Message OAuthLogin { get; }
        public Airable.V2.Objects.Message CodeLogin { get; }

        /// <summary>
        /// Each part is parsed independently, so a missing part leaves only that property null; a
        /// message whose id is not valid also leaves its property null.
        /// </summary>
        public static Authentication FromJson(AirableObjectId id, JToken json)
        {
            if ( json == null )
            {
                return null;
            }

            return new Authentication(
                id,
                Airable.V2.Objects.Form.FromJson( json[Fields.LoginForm] ),
                Airable.V2.Objects.Message.FromJson( json[Fields.OAuthLogin] ),
                Airable.V2.Objects.Message.FromJson(json[ Fields.CodeLogin]));
        }
    }
    
}
