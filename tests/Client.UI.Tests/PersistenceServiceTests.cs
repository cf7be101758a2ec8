/*
 * Checks theme listing and saving and restoring a workspace. A built-in theme is registered before
 * ThemeService is built, then checked for in its list. One PersistenceService saves a workspace
 * and last user under a temp root, and a second one, set up on the same root, applies the saved
 * theme to its own theme store.
 */
using DevExpress.Xpf.Core;
using Shared.WPF.Data;
using Shared.WPF.Services;
using Shared.WPF.Services.Interfaces;

namespace Client.UI.Tests;

public class PersistenceServiceTests
{
    /// <summary>
    /// Keeps the applied theme name so the test can read what the restoring service chose.
    /// </summary>
    private class ThemeStore : IThemeService
    {
        public List<ThemeItem> AvailableThemes { get; set; } = new();
        public string CurrentlyAppliedTheme { get; set; }
        public void ApplyTheme(string themeName = null) => CurrentlyAppliedTheme = themeName;
    }

    [Fact]
    public void ThemeListLeavesOutTheBuiltInThemesItRemoves()
    {
        Theme.RegisterTheme(new Theme("Seven", "Seven", "Standard Themes", null, null, null));
        var themes = new ThemeService();

        themes.ApplyTheme("MacTheme");

        Assert.Contains(themes.AvailableThemes, theme => theme.Name == "MacTheme");
        Assert.DoesNotContain(themes.AvailableThemes, theme => theme.Name == "Seven");
    }

    [Fact]
    public void RestoresTheSavedThemeAndLastUser()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        // The saved workspace takes this store's current theme.
        var saving = new PersistenceService(new ThemeStore { CurrentlyAppliedTheme = "MacTheme" });
        saving.Init(root);
        saving.SaveWorkSpace();
        saving.SaveLastUserDetails(new LastUserDetails { UserName = "trader1", BoothId = "B7" }, Path.Combine(root, "Users"));

        var theme = new ThemeStore();
        var restoring = new PersistenceService(theme);
        restoring.Init(root);

        // The restore returns false, yet the saved theme still reaches the new store.
        Assert.False(restoring.RestoreWorkspace(null));
        Assert.Equal("MacTheme", theme.CurrentlyAppliedTheme);
        Assert.Equal("B7", restoring.GetLastUserDetails(Path.Combine(root, "Users")).BoothId);
        // The recursive delete also removes the Users folder written above.
        Directory.Delete(root, true);
    }
}
