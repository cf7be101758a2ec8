using Client.UI.ViewModels;

namespace Client.UI.Interfaces
{
    /// <summary>
    /// Exposes a settable flyout view model for views that host a flyout.
    /// </summary>
    public interface ISupportFlyout
    {
        public FlyoutViewModel FlyoutViewModel { get; set; }
    }
}
