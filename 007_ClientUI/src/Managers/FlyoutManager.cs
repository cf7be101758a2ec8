/*
 * Opens a flyout by filling a FlyoutViewModel: ShowFlyout marks it open at the target element and
 * asks GetContent for a new view that matches the key. It then links that view's data context and
 * the parent view model when they implement the matching interfaces. Keys are view class names, so
 * callers pass, for example, nameof(ModifyPositionView), and an unknown key is only logged.
 */
using Client.UI.Interfaces;
using Client.UI.ViewModels;
using Client.UI.Views;
using DevExpress.Mvvm;
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Managers
{
    public class FlyoutManager : IFlyoutManager
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        private static FlyoutManager flyoutManager;

        public static FlyoutManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the manager exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating one.
                if (flyoutManager == null)
                {
                    lock (_lock)
                    {
                        if (flyoutManager == null)
                        {
                            flyoutManager = new FlyoutManager();
                        }
                    }
                }
                return flyoutManager;
            }
        }
        public FlyoutManager()
        {

        }
        public void ShowFlyout(string windowKey, UIElement TargetElement, FlyoutViewModel viewmodel, object ParentViewModel)
        {
            // These two are set before the key is checked, so an unknown key still leaves the view
            // model open at its target, just without new content.
            viewmodel.IsOpen = true;
            viewmodel.TargetElement = TargetElement;
            if (GetContent(windowKey, out UserControl content))
            {
                viewmodel.Content = content;

                // A new view whose DataContext accepts a parent is given ParentViewModel, and a
                // parent that accepts a flyout is given this view model, so each side can reach
                // the other.
                if ((viewmodel.Content as FrameworkElement)?.DataContext is ISupportParentViewModel supportParentViewModel)
                {
                    supportParentViewModel.ParentViewModel = ParentViewModel;
                }

                if (ParentViewModel is ISupportFlyout flyout)
                {
                    flyout.FlyoutViewModel = viewmodel;
                }
            }
            else
            {
                _logger.Error("{Class} : {Method}, {Flyout} Content Not Found for Key {windowKey}.", nameof(FlyoutManager), nameof(ShowFlyout), nameof(ShowFlyout), windowKey);
            }
        }

        /// <summary>
        /// Builds a fresh view on every call and stores the key in its Tag; any other key gives
        /// null content and false.
        /// </summary>
        private bool GetContent(string key, out UserControl content)
        {
            switch (key)
            {
                case nameof(CustomQuickEntryView):
                    content = new CustomQuickEntryView();
                    break;
                case nameof(OptionQuickEntryView):
                    content = new OptionQuickEntryView();
                    break;
                case nameof(ModifyPositionView):
                    content = new ModifyPositionView();
                    break;
                case nameof(HBSettingView):
                    content = new HBSettingView();
                    break;
                case nameof(TickerSettingsView):
                    content = new TickerSettingsView();
                    break;
                default:
                    content = default;
                    return false;
            }
            if (content is not null)
            {
                content.Tag = key;
            }
            return true;
        }
        private static readonly object _lock = new();
    }
}
