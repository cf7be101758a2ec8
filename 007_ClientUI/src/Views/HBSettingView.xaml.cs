namespace Client.UI.Views
{
    /// <summary>
    /// A Level II hot button's settings and order, edited in a flyout.
    /// </summary>
    public partial class HBSettingView
    {
        public HBSettingView()
        {
            InitializeComponent();
        }
    }
}
