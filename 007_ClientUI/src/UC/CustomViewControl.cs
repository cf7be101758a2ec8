using System.Windows.Controls;

namespace Client.UC.CustomView
{
    /// <summary>
    /// Base of the views that the window and settings layouts host.
    /// </summary>
    public class CustomViewControl : UserControl
    {
    }
}
