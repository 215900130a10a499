/*
 * Wraps the toolkit's SetAppThemeColor so it returns the object itself, letting theme colors be
 * set in fluent markup chains.
 */
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
	internal static class TalrerenBindableObjectExtensions
	{
		public static TBindable SetTalrerenAppThemeColor<TBindable>(this TBindable self, BindableProperty targetProperty, Color light, Color dark) where TBindable : BindableObject
		{
			self.SetAppThemeColor(targetProperty, light, dark);
			return self;
		}
	}

}
