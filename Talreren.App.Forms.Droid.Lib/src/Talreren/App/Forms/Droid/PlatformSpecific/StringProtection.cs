/*
 * Provides a string protector for Forms dependency lookup. Both ProtectAsync and UnprotectAsync
 * return the input string unchanged, as an already completed task.
 */
#region Usings

using System.Threading.Tasks;
using Talreren.App.Core.PlatformSpecific;
using Xamarin.Essentials;

#endregion

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.PlatformSpecific.StringProtection))]
namespace Talreren.App.Forms.Droid.PlatformSpecific
{
    public class StringProtection : IStringProtection
    {
        public Task<string> ProtectAsync(string input)
        {
            return Task.FromResult(input);
        }

        public Task<string> UnprotectAsync(string input)
        {
            return Task.FromResult(input);
        }
    }
}
