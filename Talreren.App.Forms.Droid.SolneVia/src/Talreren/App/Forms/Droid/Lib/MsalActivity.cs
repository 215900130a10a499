using Microsoft.Identity.Client;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Talreren.App.Forms.Droid.Lib
{
    // Define a "msal{ClientId}" URI scheme to receive responses from MSAL
    [Activity]
    [IntentFilter
        (new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataHost = "auth",
        DataScheme = "msalYOUR_CLIENT_ID")
    ]
    public class MsalActivity : BrowserTabActivity { }
}
