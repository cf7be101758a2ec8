/*
 * Contract for listing the available themes and applying one by name.
 */
using System.Collections.Generic;
using Shared.WPF.Data;

namespace Shared.WPF.Services.Interfaces;

public interface IThemeService
{
    List<ThemeItem> AvailableThemes { get; set; }

    string CurrentlyAppliedTheme { get; }

    void ApplyTheme(string themeName = null);
}
