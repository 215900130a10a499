#pragma warning disable 1591
[assembly: global::Android.Runtime.ResourceDesignerAttribute("Talreren.App.Forms.Droid.Lib.Resource", IsApplication=false)]

namespace Talreren.App.Forms.Droid.Lib
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.3.31")]
	public partial class Resource
	{
		public partial class Layout
		{
			// aapt resource value: 0x7F0C0001
			public static int Tabbar = 2131492865;
			// aapt resource value: 0x7F0C0002
			public static int Toolbar = 2131492866;
		}
	}
}
#pragma warning restore 1591
