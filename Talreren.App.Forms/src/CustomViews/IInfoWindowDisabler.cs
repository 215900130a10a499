/*
 * Interface with one method that receives an untyped object argument.
 */
namespace Talreren.App.Forms.CustomViews
{
    public interface IInfoWindowDisabler
    {
        void HideTheFuckingInfoWindow(object o);
    }
}
