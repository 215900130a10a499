namespace Talreren.App.Forms
{
    /// <summary>
    /// The OAuth sign-in of the Salesforce product (ProductId "SF"): the same page, the token sent
    /// under Salesforce's name unless the config names the provider.
    /// </summary>
    public class SfOAuthPage : OAuthPage
    {
        public SfOAuthPage() : base("Salesforce")
        {
        }
    }
}
