using Client.UI.Settings;
using DevExpress.Mvvm;
using System.Windows;
using System.Windows.Input;

namespace Client.UI.ViewModels
{
    public class FlyoutViewModel : BindableBase
    {
        /// <summary>
        /// Returns ICommand object bound to Close method.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Default constructor for FlyoutViewModel class
        /// </summary>
        public FlyoutViewModel(FlyoutControlSettings flyoutControlSettings = null)
        {
            // Null is allowed, which leaves the flyout with no settings.
            FlyoutControlSettings = flyoutControlSettings;

            CloseCommand = new DelegateCommand(Close);
        }

        /// <summary>
        /// Property determines whether flyout panel is open.
        /// </summary>
        public virtual bool IsOpen
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Property determines which UIElement is Flyout Target element.
        /// </summary>
        public virtual UIElement TargetElement
        {
            get => GetValue<UIElement>();
            set => SetValue(value);
        }

        /// <summary>
        /// Property determines flyout content
        /// </summary>
        public virtual object Content
        {
            get => GetValue<object>();
            set => SetValue(value);
        }

        /// <summary>
        /// Property Flyout control settings
        /// </summary>
        public virtual FlyoutControlSettings FlyoutControlSettings
        {
            get => GetValue<FlyoutControlSettings>();
            set => SetValue(value);
        }

        /// <summary>
        /// Method sets flyout panel visibility to false.
        /// </summary>
        private void Close()
        {
            // Written only when open, so closing an already closed flyout raises no change for
            // IsOpen.
            if (IsOpen is true)
                IsOpen = false;

            // Target and content are released on every close, so the next opening must set them
            // again.
            TargetElement = null;
            Content = null;
        }
    }
}
