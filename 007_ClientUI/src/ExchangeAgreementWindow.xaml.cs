namespace Client.UI
{
    /// <summary>
    /// Lists the market data agreements the user has accepted.
    /// </summary>
    public partial class ExchangeAgreementWindow
    {
        private static ExchangeAgreementWindow instance;

        /// <summary>
        /// The open window, or a new one when none is open, since a closed window cannot be shown
        /// again.
        /// </summary>
        public static ExchangeAgreementWindow Instance => instance ??= new ExchangeAgreementWindow();

        private ExchangeAgreementWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => instance = null;
        }
    }
}
