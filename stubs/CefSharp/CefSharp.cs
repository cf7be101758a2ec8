// Compile-only stand-in for an unserved library (CefSharp, the embedded Chromium browser), written from its callers.
using System.Windows;
using System.Windows.Controls;
using CefSharp.Core;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }
        public static TaskFactory UIThreadTaskFactory { get; } = new TaskFactory();

        /// <summary>
        /// This stub only sets IsInitialized and returns true. Real CefSharp starts the Chromium
        /// runtime with these settings and can return false.
        /// </summary>
        public static bool Initialize(CefSharp.Wpf.CefSettings settings)
        {
            IsInitialized = true;
            return true;
        }
    }

    public static class CefSharpSettings
    {
        public static bool ConcurrentTaskExecution { get; set; }
    }

    public enum LogSeverity { Default }

    public enum CefState { Enabled }

    public interface IContextMenuHandler { }

    public interface IRequestHandler { }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind);
    }

    public interface IBrowser
    {
        bool IsLoading { get; }
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code);
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IBrowserHost
    {
        Task<int> ExecuteDevToolsMethod(int messageId, string method, IDictionary<string, object> parameters = null);
    }

    public class JavascriptResponse
    {
        public object Result { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public IBrowser Browser { get; }
    }
}

namespace CefSharp.Core
{
    public class BrowserSettings
    {
        public BrowserSettings(bool autoPlayMedia = false) { }
        public CefState LocalStorage { get; set; }
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings
    {
        public string CachePath { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public string LogFile { get; set; }
        public LogSeverity LogSeverity { get; set; }
    }

    public class ChromiumWebBrowser : Control, IDisposable
    {
        public IContextMenuHandler MenuHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public BrowserSettings BrowserSettings { get; set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; }
        public bool IsBrowserInitialized { get; }
        public bool IsLoading { get; }
        public bool IsDisposed { get; private set; }
        public bool CanExecuteJavascriptInMainFrame { get; }
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        /// <summary>
        /// In this stub, Load and ExecuteScriptAsync do nothing and GetMainFrame and GetBrowserHost
        /// return null. CefSharp navigates, runs the script and returns the browser's live frame
        /// and host.
        /// </summary>
        public void Load(string url) { }
        public void ExecuteScriptAsync(string methodName, params object[] args) { }
        public IFrame GetMainFrame() => null;
        public IBrowserHost GetBrowserHost() => null;
        public void Dispose() => IsDisposed = true;
    }
}
