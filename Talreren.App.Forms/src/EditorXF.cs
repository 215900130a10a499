/*
 * An Editor that invalidates its measure after every text change.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms
{
	public class EditorXF : Editor
    {
        public EditorXF()
        {
            this.TextChanged += (s, e) => InvalidateMeasure();
        }
    }
}
