/*
 * Enumerates four menu actions; their underlying values run from 0 upward.
 */
namespace Talreren.App.Forms
{
    public enum MenuItemType
    {
        Signout,
        ChangeUser,
        Settings,
        About
    }
}
