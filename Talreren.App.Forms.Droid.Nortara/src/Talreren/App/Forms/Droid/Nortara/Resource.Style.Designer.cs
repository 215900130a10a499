#pragma warning disable 1591

namespace Talreren.App.Forms.Droid.Nortara {
  public partial class Resource {
    
    public partial class Style {
      
      /// <summary>
      /// Runs once, before first use of Style, refreshing resource ids to match the app.
      /// </summary>
      static Style() {
        global::Android.Runtime.ResourceIdManager.UpdateIdValues();
      }
      
      /// <summary>
      /// Private constructor keeps this id holder from being instantiated.
      /// </summary>
      private Style() {
      }
    }
  }
}
#pragma warning restore 1591
