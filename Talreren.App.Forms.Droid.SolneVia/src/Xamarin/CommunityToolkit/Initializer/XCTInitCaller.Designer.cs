#pragma warning disable 1591

namespace Xamarin.CommunityToolkit.Initializer
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.CommunityToolkit.Initializer", "1.0.0.0")]
	internal sealed class XCTInitCaller
	{
		public void CallInit()
		{
			Xamarin.CommunityToolkit.Helpers.XCT.Init();
		}
	}
}
#pragma warning restore 1591
