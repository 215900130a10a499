#pragma warning disable 1591

namespace Talreren.App.Forms.Droid.Nortara {
	
	
	/// <summary>
	/// Representation of a Resource file at runtime.
	/// The purpose of this class is to save space by mapping from
	/// a unique index into constant string tables to the value at runtime.
	/// IE: instead of the key being a string, just make it an index.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.2.4.160")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
