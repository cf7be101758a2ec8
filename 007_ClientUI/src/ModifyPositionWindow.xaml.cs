using DevExpress.Xpf.Core;

namespace Client.UI
{
    /// <summary>
    /// Interaction logic for ModifyPositionWindow.xaml
    /// </summary>
    public partial class ModifyPositionWindow : ThemedWindow
    {
        public ModifyPositionWindow()
        {
            // No view model of its own: ActionManager always passes one that carries the position,
            // and the view reads that position as soon as its parent is set.
            InitializeComponent();
        }
    }
}
