namespace Talreren.App.Forms.Droid.SolneVia
{
    public partial class Resource
    {
        public partial class Color
        {
            static Color()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Color()
            {
            }
        }
    }
}
