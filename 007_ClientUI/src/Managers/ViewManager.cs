/*
 * Turns XAML profiles into live WPF views by parsing them at run time. One shared instance is
 * created on first use with the file-based profile manager, or replaced through the Default
 * setter. Its constructor loads the assemblies the XAML may reference and prepares a parser
 * context that maps every namespace of the Client.UI assembly. GenerateView then only has to fetch
 * the profile stream for a key and hand it to XamlReader.
 */
using System.Windows;
using System.IO;
using System.Windows.Markup;
using System.Reflection;
using System;
using System.Linq;

using Client.UI.Interfaces;

namespace Client.UI.Managers
{
    /// <summary>
    /// View manager class.
    /// </summary>
    public class ViewManager : IViewManager
    {
        /// <summary>
        /// Service instance.
        /// </summary>
        private static IViewManager viewManager;

        /// <summary>
        /// Profile manager field.
        /// </summary>
        private readonly IProfileManager profileManager;

        /// <summary>
        /// The parser context.
        /// </summary>
        private ParserContext parserContext;

        private static readonly object _lock = new object();

        /// <summary>
        /// Property to hold the singleton object of the class.
        /// </summary>
        public static IViewManager Default
        {
            get
            {
                if (ViewManager.viewManager == null)
                {
                    lock (_lock)
                    {
                        if (ViewManager.viewManager == null)
                        {
                            ViewManager.viewManager = new ViewManager(FileProfileManager.Instance);
                        }
                    }
                }

                return ViewManager.viewManager;
            }

            // Null assignments are ignored, so the shared instance can be swapped but never
            // cleared.
            set
            {
                if (value != null)
                {
                    lock (_lock)
                    {
                        ViewManager.viewManager = value;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewManager" /> class.
        /// </summary>
        /// <param name="profileManager">The profile manager.</param>
        public ViewManager(IProfileManager profileManager)
        {
            // Loads by file name the DevExpress assemblies in the base directory that match the
            // pattern, plus three named ones, so the types they define resolve while XamlReader
            // parses. A name that cannot be found makes Assembly.Load, and so the constructor,
            // throw.
            var assemblies = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "DevExpress*.v22.1*.dll");
            foreach (var assembly in assemblies)
            {
                Assembly.Load(Path.GetFileNameWithoutExtension(assembly));
            }

            Assembly.Load("Microsoft.Xaml.Behaviors");
            Assembly.Load("CefSharp.Core");
            Assembly.Load("NHotkey.Wpf");
            
            this.profileManager = profileManager;
            this.parserContext = new ParserContext();
            // Relative URIs inside parsed XAML resolve against the Views folder of the Client.UI
            // assembly.
            this.parserContext.BaseUri = new Uri("pack://application:,,,/Client.UI;component/Views/", UriKind.Absolute);
            this.parserContext.XamlTypeMapper = XamlTypeMapper.DefaultMapper;

            // Maps each distinct namespace of Client.UI so that xmlns="clr-namespace:X" works
            // without an assembly part. For example, Client.UI.Managers maps to
            // clr-namespace:Client.UI.Managers in assembly Client.UI. Types in the global
            // namespace report a null namespace and are skipped.
            var clientNameSpaces = Assembly.Load("Client.UI").GetTypes().Select(t => t.Namespace).Distinct();
            foreach (var nameSpace in clientNameSpaces)
            {
                if (nameSpace != null)
                {
                    this.parserContext.XamlTypeMapper.AddMappingProcessingInstruction("clr-namespace:" + nameSpace, nameSpace, "Client.UI");
                }
            }
        }

        /// <summary>
        /// Generates the view.
        /// </summary>
        /// <param name="viewKey">The view key.</param>
        /// <returns>The view.</returns>
        public object GenerateView(string viewKey)
        {
            // A null stream means there is no profile for the key, and the method returns null; a
            // using block on a null reference skips Dispose. Otherwise the stream is disposed once
            // parsing ends.
            using (var stream = this.profileManager.GetProfileAsStream(viewKey))
            {
                if (stream != null)
                {
                    var view = XamlReader.Load(stream, this.parserContext) as FrameworkElement;
                    // Tag records the key the view was built from.
                    view.Tag = viewKey;
                    return view;
                }

                return null;
            }
        }
    }
}
