namespace Client.UI
{
    /// <summary>
    /// The chat window. The client holds no chat logic or view model, so it has no content.
    /// </summary>
    public partial class ChatWindow
    {
        public ChatWindow()
        {
            InitializeComponent();
        }
    }
}
