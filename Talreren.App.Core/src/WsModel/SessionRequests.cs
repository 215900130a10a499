namespace Talreren.App.Core.WsModel
{
    /// <summary>
    /// Body of POST Session. IMEI, Device and Resolution describe the device; Token and
    /// Authenticator are set for a token or OAuth sign-in.
    /// </summary>
    public class ConnectionRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public string Authenticator { get; set; }
        public string IMEI { get; set; }
        public string Device { get; set; }
        public string Resolution { get; set; }
    }

    /// <summary>
    /// Answer of POST Session. ContractID is the session id; SessionExpiration is in minutes.
    /// </summary>
    public class LoginResponse
    {
        public string ContractID { get; set; }
        public string UserID { get; set; }
        public int? SessionExpiration { get; set; }
    }

    public class RegisterRequest
    {
        public string Civility { get; set; }
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Number { get; set; }
        public string Password { get; set; }
        public string Username { get; set; }
    }

    public class FirebaseRegistrationTokenRequest
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// The answer of calls that return no data.
    /// </summary>
    public class EmptyResponse
    {
    }

    /// <summary>
    /// Body of POST Purchase: the uid of the locked node or document to buy.
    /// </summary>
    public class PurchaseRequest
    {
        public string Uid { get; set; }
    }
}
