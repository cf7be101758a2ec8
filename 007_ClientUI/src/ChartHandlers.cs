using CefSharp;

namespace Client.UI
{
    /// <summary>
    /// Context-menu handler of the chart browser; the page's own menu is the only one shown.
    /// </summary>
    public class CustomMenuHandler : IContextMenuHandler
    {
    }

    /// <summary>
    /// Request handler of the chart browser. Its resource handler reports a chart page that failed
    /// to load, so the window can switch to the next web server.
    /// </summary>
    public class CustomRequestHandler : IRequestHandler
    {
        public CustomResourceRequestHandler customResourceRequestHandler = new CustomResourceRequestHandler();
    }

    public class CustomResourceRequestHandler
    {
        public event EventHandler<string> handler;
    }
}
