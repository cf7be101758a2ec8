using DevExpress.Xpf.Core;

namespace Client.UI.DXSplashScreen
{
    /// <summary>
    /// The startup splash: DXSplashScreen hands it the progress in percent, and the state text as
    /// its DataContext.
    /// </summary>
    public partial class SplashScreen : ISplashScreen
    {
        public SplashScreen()
        {
            InitializeComponent();
        }

        public void Progress(double value)
        {
            progressBar.Value = value;
        }
    }
}
