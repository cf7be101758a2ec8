// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: DevExpress.Xpf.Core; only the splash screen and the attaching of a workspace manager run. The desktop-shortcut helper (ShellHelper) is compile-only too: it needs the Windows shell, and answers false.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window
    {
        public static bool RoundCorners { get; set; }
        public ObservableCollection<object> HeaderItems { get; } = new ObservableCollection<object>();
    }

    public enum WindowTitleAlignment { Left }

    public class ThemedMessageBoxWindow : ThemedWindow
    {
        public string Text { get; set; }
        public ImageSource Image { get; set; }
        public WindowTitleAlignment TitleAlignment { get; set; }
        public bool ShowGlow { get; set; }
        public bool UseGlowColors { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public ObservableCollection<UICommand> DialogButtons { get; } = new ObservableCollection<UICommand>();
    }

    public static class ThemedMessageBox
    {
        /// <summary>
        /// This overload shows no window and returns the default button, or MessageBoxResult.None
        /// when that is null, unlike DevExpress, which shows a modal themed message box and returns
        /// the button the user picked.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string title, string text, MessageBoxButton messageBoxButtons,
            MessageBoxResult? defaultButton, MessageBoxImage icon, bool showActivated = true,
            MessageBoxOptions options = MessageBoxOptions.None,
            WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowTitleAlignment titleAlignment = WindowTitleAlignment.Left, ImageSource image = null)
            => defaultButton ?? MessageBoxResult.None;

        /// <summary>
        /// No dialog appears here either: the given default button comes back unchanged instead of
        /// the user's choice.
        /// </summary>
        public static UICommand Show(string text, IEnumerable<UICommand> messageBoxButtons, UICommand defaultButton,
            string title, MessageBoxImage icon, bool showActivated, MessageBoxOptions options,
            WindowStartupLocation windowStartupLocation)
            => defaultButton;
    }

    public static class MessageBoxEnumsConverter
    {
        public static MessageBoxButton ToMessageBoxButton(MessageButton button) => ByName<MessageBoxButton>(button);
        public static MessageBoxImage ToMessageBoxImage(MessageIcon icon) => ByName<MessageBoxImage>(icon);
        public static MessageBoxResult? ToMessageBoxResult(MessageResult result) => ByName<MessageBoxResult>(result);
        public static MessageResult ToMessageResult(MessageBoxResult result) => ByName<MessageResult>(result);
        internal static MessageButton ToMessageButton(MessageBoxButton button) => ByName<MessageButton>(button);
        internal static MessageResult ToMessageResult(MessageBoxResult? result) => ByName<MessageResult>(result ?? MessageBoxResult.None);

        // MessageBoxImage has several names per value, so it is mapped by value.
        internal static MessageIcon ToMessageIcon(MessageBoxImage icon) => icon switch
        {
            MessageBoxImage.Error => MessageIcon.Error,
            MessageBoxImage.Question => MessageIcon.Question,
            MessageBoxImage.Warning => MessageIcon.Warning,
            MessageBoxImage.Information => MessageIcon.Information,
            _ => default
        };

        static T ByName<T>(Enum value) where T : struct, Enum => Enum.TryParse(value.ToString(), out T result) ? result : default;
    }

    public class DXMessageBoxService : ServiceBase, IMessageBoxService
    {
        public static readonly DependencyProperty SetMessageBoxOwnerProperty = DependencyProperty.Register(
            "SetMessageBoxOwner", typeof(bool), typeof(DXMessageBoxService), new PropertyMetadata(true));

        public bool SetMessageBoxOwner
        {
            get => (bool)GetValue(SetMessageBoxOwnerProperty);
            set => SetValue(SetMessageBoxOwnerProperty, value);
        }

        /// <summary>
        /// The owner passed on is always null, so SetMessageBoxOwner has no effect in this stub,
        /// unlike DevExpress, where true makes the view's window own the message box.
        /// </summary>
        MessageResult IMessageBoxService.Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
            => MessageBoxEnumsConverter.ToMessageResult(ThemedMessageBox.Show(null, caption, messageBoxText,
                MessageBoxEnumsConverter.ToMessageBoxButton(button), MessageBoxEnumsConverter.ToMessageBoxResult(defaultResult),
                MessageBoxEnumsConverter.ToMessageBoxImage(icon)));
    }

    public static class ApplicationThemeHelper
    {
        /// <summary>
        /// Setting the name here only stores it, unlike DevExpress, where assigning
        /// ApplicationThemeName applies that theme to the application.
        /// </summary>
        public static string ApplicationThemeName { get; set; }
    }

    public static class CompatibilitySettings
    {
        public static bool UseThemedMessageBoxInServices { get; set; }
    }

    public static class ClearAutomationEventsHelper
    {
        public static void ClearAutomationEvents() { }
    }

    public static class ShellHelper
    {
        public static bool IsApplicationShortcutExist(string applicationName) => false;
        public static bool TryCreateShortcut(string applicationId, string name) => false;
    }

    public interface ISplashScreen
    {
        void Progress(double value);
    }

    /// <summary>
    /// Runs one splash window on its own STA thread: progress goes to its ISplashScreen.Progress
    /// in percent, the state becomes its DataContext.
    /// </summary>
    public static class DXSplashScreen
    {
        private static Window splash;

        public static void Show<T>() where T : Window, new()
        {
            using var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                splash = new T();
                splash.Show();
                shown.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.Wait();
        }

        public static void Close()
        {
            Invoke(window => { window.Close(); window.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background); });
            splash = null;
        }

        public static void Progress(double value, double maxValue) => Invoke(window => (window as ISplashScreen)?.Progress(value * 100 / maxValue));
        public static void SetState(object state) => Invoke(window => window.DataContext = state);
        public static void CallSplashScreenMethod<T>(Action<T> action) => Invoke(window => action((T)(object)window));

        private static void Invoke(Action<Window> action)
        {
            var window = splash;
            window?.Dispatcher.Invoke(() => action(window));
        }
    }

    public class DXTabControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(DXTabControl));

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public DataTemplate ItemHeaderTemplate { get; set; }
        public object SelectedItem { get; set; }
        /// <summary>
        /// SelectedContainer is never set, so it stays null, and SelectionChanged is never raised
        /// in this stub, unlike the DevExpress tab control.
        /// </summary>
        public DXTabItem SelectedContainer { get; }
        public event EventHandler<TabControlSelectionChangedEventArgs> SelectionChanged;
    }

    public class DXTabItem : HeaderedContentControl { }

    public class TabControlSelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void ThemeChangedRoutedEventHandler(DependencyObject sender, ThemeChangedRoutedEventArgs e);

    public class ThemeChangedRoutedEventArgs : RoutedEventArgs { }

    public static class ThemeManager
    {
        public static event ThemeChangedRoutedEventHandler ApplicationThemeChanged;
    }

    public class Theme
    {
        /// <summary>
        /// The list starts empty, so Themes and FindTheme know only themes passed to RegisterTheme,
        /// unlike DevExpress, whose list already holds its built-in themes.
        /// </summary>
        static readonly List<Theme> themes = new List<Theme>();

        /// <summary>
        /// The small and SVG glyph arguments are dropped here, unlike DevExpress, whose Theme keeps
        /// them as SmallGlyph and SvgGlyph.
        /// </summary>
        public Theme(string name, string fullName, string category, Uri smallGlyph, Uri largeGlyph, Uri svgGlyph)
        {
            Name = name;
            FullName = fullName;
            Category = category;
            LargeGlyph = largeGlyph;
        }

        public string Name { get; }
        public string FullName { get; }
        public string Category { get; }
        public Uri LargeGlyph { get; }
        public string AssemblyName { get; set; }

        public static IReadOnlyList<Theme> Themes => themes.ToList();
        public static Theme FindTheme(string name) => themes.FirstOrDefault(t => t.Name == name);
        public static void RegisterTheme(Theme theme) => themes.Add(theme);
        public static void RemoveTheme(string name) => themes.RemoveAll(t => t.Name == name);
    }

    /// <summary>
    /// IsEnabled="True" attaches a manager to the element and GetWorkspaceManager returns it; its
    /// captures, saves and loads write and read nothing.
    /// </summary>
    public class WorkspaceManager
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(WorkspaceManager),
            new PropertyMetadata(false, (d, e) => d.SetValue(ManagerProperty, (bool)e.NewValue ? new WorkspaceManager() : null)));

        static readonly DependencyProperty ManagerProperty = DependencyProperty.RegisterAttached(
            "Manager", typeof(WorkspaceManager), typeof(WorkspaceManager));

        public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);
        public static WorkspaceManager GetWorkspaceManager(DependencyObject obj) => (WorkspaceManager)obj?.GetValue(ManagerProperty);
        public void CaptureWorkspace(string name) { }
        public void ApplyWorkspace(string name) { }
        public void LoadWorkspace(string name, Stream stream) { }
        public void LoadWorkspace(string name, string fileName) { }
        public void SaveWorkspace(string name, Stream stream) { }
        public void SaveWorkspace(string name, string fileName) { }
        public void RemoveWorkspace(string name) { }
    }

    public static class LayoutTreeHelper
    {
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child, DependencyObject stopAt = null)
        {
            for (var parent = VisualTreeHelper.GetParent(child); parent != null && parent != stopAt; parent = VisualTreeHelper.GetParent(parent))
                yield return parent;
        }
    }

    public class SvgImageSourceExtension : MarkupExtension
    {
        public Uri Uri { get; set; }
        /// <summary>
        /// This gives null, so no image appears, unlike DevExpress, which builds an image source
        /// from the SVG at Uri.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    public class RecordDragDropData { }

    public class StartRecordDragEventArgs : RoutedEventArgs
    {
        public bool AllowDrag { get; set; }
        public IDataObject Data { get; }
    }

    public class DragRecordOverEventArgs : RoutedEventArgs
    {
        public IDataObject Data { get; }
        public DragDropEffects Effects { get; set; }
    }

    public class CompleteRecordDragDropEventArgs : RoutedEventArgs { }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    public class Format : Freezable
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        protected override Freezable CreateInstanceCore() => new Format();
    }

    public class FormatInfo : Freezable
    {
        public string FormatName { get; set; }
        public string DisplayName { get; set; }
        public Format Format { get; set; }
        protected override Freezable CreateInstanceCore() => new FormatInfo();
    }

    public class FormatInfoCollection : FreezableCollection<FormatInfo> { }
}

namespace DevExpress.Xpf.Core.Serialization
{
    public static class DXSerializer
    {
        public static void SetSerializationID(DependencyObject obj, string value) { }
    }
}
