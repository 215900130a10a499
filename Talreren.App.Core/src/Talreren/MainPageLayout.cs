namespace Talreren
{
    /// <summary>
    /// The main container. The brands name the same three layouts differently.
    /// </summary>
    public enum MainPageLayout
    {
        Shell,
        Tabs,
        Burger,
        NativeToolBar = Shell,
        Tile = Shell,
        Horizontal = Tabs,
        List = Tabs,
        LeftMenu = Burger
    }
}
