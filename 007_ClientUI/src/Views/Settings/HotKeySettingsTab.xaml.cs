/*
 * Code-behind for the hot key settings tab; its constructor only loads the tab's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;


namespace Client.UI.Views.Settings
{
    public partial class HotKeySettingsTab : Client.UC.CustomView.CustomViewControl
    {
        public HotKeySettingsTab()
        {
            InitializeComponent();
        }
    }
}
