namespace Talreren
{
    /// <summary>
    /// The OAuth provider a brand signs in with; a brand without one returns null.
    /// </summary>
    public class OAuthConfig
    {
        /// <summary>
        /// The provider's name as the server knows it; it goes with the token.
        /// </summary>
        public string Authenticator { get; set; }

        /// <summary>
        /// The placeholder that the scheme of the MSAL redirect activity names ("msalYOUR_CLIENT_ID").
        /// </summary>
        public string ClientId { get; set; } = "YOUR_CLIENT_ID";

        public string[] Scopes { get; set; } = new string[0];

        /// <summary>
        /// The provider's authorization page and the address it sends the token back to
        /// (OAuthPage).
        /// </summary>
        public string AuthorizeUrl { get; set; }

        public string RedirectUrl { get; set; }
    }
}
