/*
 * Registers two custom DevExpress themes, trims the built-in theme list and applies a theme
 * application-wide by name. The first ApplyTheme call registers the themes, removes several
 * built-in ones and fills AvailableThemes; later calls only apply. A null or empty name falls back
 * to the default theme. CurrentlyAppliedTheme reports the default name even before any theme has
 * been applied.
 */
using DevExpress.Xpf.Core;
using NLog;
using Shared.WPF.Data;
using Shared.WPF.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Shared.WPF.Services
{
    public class ThemeService : IThemeService
    {
        public string CurrentlyAppliedTheme { get; private set; } = DEFAULT_THEME_NAME;
        public List<ThemeItem> AvailableThemes { get; set; } = new List<ThemeItem>();
        private const string DEFAULT_THEME_NAME = "VS2017DarkTheme";
        private const string MAC_THEME_NAME = "MacTheme";
        private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// Set at the end of RegisterThemes, so registration and filling AvailableThemes happen
        /// once per instance.
        /// </summary>
        private bool _areThemesRegistered = false;
        public void ApplyTheme(string themeName)
        {
            if (_areThemesRegistered == false)
            {
                RegisterThemes();
            }
            // Null or empty input applies the default theme and records it, so
            // CurrentlyAppliedTheme is never empty.
            if (string.IsNullOrEmpty(themeName) == true)
            {
                Apply(DEFAULT_THEME_NAME);
                CurrentlyAppliedTheme = DEFAULT_THEME_NAME;
                return;
            }

            Apply(themeName);
            CurrentlyAppliedTheme = themeName;
        }
        /// <summary>
        /// Only the two known theme names produce a Theme; any other name is logged but registers
        /// nothing.
        /// </summary>
        private void RegisterCustomTheme(string themeName, string assemblyName)
        {
            string projectName = Assembly.GetExecutingAssembly().GetName().Name;
            Theme theme = null;
            _logger.Info("Registering custom theme {themeName}", themeName);
            switch (themeName)
            {
                case DEFAULT_THEME_NAME:
                    theme = new Theme(themeName, themeName, "IxneVex Themes",
                        new Uri($"/{projectName};component/Resources/Images/IxneVexICon16x16.png", UriKind.Relative),
                        new Uri($"/{projectName};component/Resources/Images/IxneVexICon.png", UriKind.Relative),
                        null)
                    {
                        AssemblyName = assemblyName
                    };
                    break;
                case MAC_THEME_NAME:
                    theme = new Theme(themeName, themeName, "IxneVex Themes",
                        new Uri($"/{projectName};component/Resources/Images/IxneVex_crystal16x16.png", UriKind.Relative),
                        new Uri($"/{projectName};component/Resources/Images/IxneVex_crystal.png", UriKind.Relative),
                        null)
                    {
                        AssemblyName = assemblyName
                    };
                    break;
            }
            if (theme != null)
            {
                // Theme registration is global, so the lookup avoids registering the same name
                // twice when another instance has already done it.
                if (Theme.FindTheme(themeName) == null)
                {
                    Theme.RegisterTheme(theme);
                }
            }
        }
        private void RegisterThemes()
        {
            // Example: MAC_THEME_NAME gives the assembly name
            // "DevExpress.Xpf.Themes.MacTheme.v22.1".
            RegisterCustomTheme(MAC_THEME_NAME, GetFullAssemblyName(MAC_THEME_NAME));
            RegisterCustomTheme(DEFAULT_THEME_NAME, GetFullAssemblyName(DEFAULT_THEME_NAME));
            _logger.Info("Registering built in themes");
            Theme.RemoveTheme("MetropolisDark");
            Theme.RemoveTheme("MetropolisLight");
            Theme.RemoveTheme("DeepBlue");
            Theme.RemoveTheme("DXStyle");
            Theme.RemoveTheme("LightGray");
            Theme.RemoveTheme("Seven");
            Theme.RemoveTheme("VS2010");
            // The list is captured after the RemoveTheme calls above, so it offers only themes
            // that can still be applied.
            foreach (var item in Theme.Themes)
            {
                AvailableThemes.Add(new ThemeItem()
                {
                    Category = item.Category,
                    Name = item.Name,
                    FullName = item.FullName,
                    ImagePath = item.LargeGlyph
                });
            }
            _areThemesRegistered = true;
        }
        /// <summary>
        /// ThemedWindow.RoundCorners is static, so this setting applies to every themed window.
        /// </summary>
        private void SetRoundedCorners(bool isRounded)
        {
            ThemedWindow.RoundCorners = isRounded;
        }
        private void Apply(string themeName)
        {
            _logger.Info("Applying Theme {themeName}", themeName);
            // Setting ApplicationThemeName switches the theme for the whole application, not for a
            // single window.
            ApplicationThemeHelper.ApplicationThemeName = themeName;
        }
        private string GetFullAssemblyName(string themeName)
        {
            return $"DevExpress.Xpf.Themes" + "." + themeName + ".v22.1";
        }
    }
}
