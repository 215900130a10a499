/*
 * A settable boolean paired with an Index that the constructor leaves at zero.
 */
namespace Talreren.App.Core.ViewModels
{
    public class WrappedBoolean {
        public bool Value {get;set;}
        public int Index {get;set;}

        public WrappedBoolean(bool value)
        {
            this.Value = value;
        }
    }
}
