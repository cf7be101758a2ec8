/*
 * Shows a flyout for a window key over a target element, together with its parent view model.
 */
using Client.UI.ViewModels;

using System.Windows;

namespace Client.UI.Interfaces
{
    public interface IFlyoutManager
    {
        void ShowFlyout(string windowKey, UIElement TargetElement, FlyoutViewModel viewmodel, object ParentViewModel);
    }
}
