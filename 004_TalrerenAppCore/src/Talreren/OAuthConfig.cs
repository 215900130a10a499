namespace Talreren
{
    /// <summary>
    /// The OAuth provider a brand signs in with; a brand without one returns null.
    /// </summary>
    public class OAuthConfig
    {
    }
}
