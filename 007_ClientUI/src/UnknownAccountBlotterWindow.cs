namespace Client.UI
{
    /// <summary>
    /// The blotter window under its own key, so the package counts it apart; MainbarViewModel
    /// turns its view model into the unknown-account blotter.
    /// </summary>
    public class UnknownAccountBlotterWindow : BlotterWindow
    {
    }
}
