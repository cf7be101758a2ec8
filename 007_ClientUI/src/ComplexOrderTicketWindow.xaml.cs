namespace Client.UI
{
    /// <summary>
    /// Complex (multi-leg) ticket window, opened under the keys ComplexOrderTicketWindow and
    /// ComplexTicketWindow; its XAML builds ComplexOrderTicketWindowViewModel unless WindowManager
    /// passes a data context, and hosts the ComplexOrderQuickEntryView of that view model.
    /// </summary>
    public partial class ComplexOrderTicketWindow
    {
        public ComplexOrderTicketWindow() => InitializeComponent();
    }
}
