/*
 * Window-level view model for the About dialog: it keeps the window sizing to its content width,
 * and sets that again whenever the shared window font settings report a property change.
 */
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel;
using System.Windows;

namespace Client.UI.ViewModels
{
    [POCOViewModel()]
    public class AboutWindowView : StateAwareViewModel
    {
        public virtual SizeToContent sizeToContent { get; set; } = SizeToContent.Width;
        public AboutWindowView()
        {
            sizeToContent = SizeToContent.Width;
            // The handler is attached only when the font settings object supports change
            // notification; otherwise the width sizing is set just once, here.
            if((Managers.Settings.Instance.GeneralSettings.WindowFontSettings as INotifyPropertyChanged) !=null)
                (Managers.Settings.Instance.GeneralSettings.WindowFontSettings as INotifyPropertyChanged).PropertyChanged += 
                    new PropertyChangedEventHandler(NotifyProperty_PropertyChanged);
        }
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            sizeToContent = SizeToContent.Width;
        }
    }
}
