// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: DevExpress.Xpf.Bars.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : FrameworkContentElement
    {
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public object Content { get; set; }
        public ImageSource Glyph { get; set; }
        /// <summary>
        /// No code here raises ItemClick, so it never fires in this stub, unlike DevExpress, where
        /// a click on the item raises it.
        /// </summary>
        public event ItemClickEventHandler ItemClick;
    }

    public class BarButtonItem : BarItem { }

    public class BarCheckItem : BarItem { }

    public class BarItemLinkSeparator : FrameworkContentElement { }

    public static class BarItemLinkActionBase
    {
        public static void SetItemLinkIndex(DependencyObject obj, int value) { }
    }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public BarItem Item { get; }
    }

    public static class ElementRegistrator
    {
        public static bool GlobalSkipUniquenessCheck { get; set; }
    }
}
