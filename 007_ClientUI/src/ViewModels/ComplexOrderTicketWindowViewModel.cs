/*
 * Drives the complex order ticket window: it sizes the window, saves and restores the
 * symbol-linked colour and the stock-leg flag, and hosts a quick-entry child view model. The
 * height is rebuilt from a fixed base plus an optional stock-leg band whenever the window loads,
 * the theme changes, the ticket font settings change or state is restored. OnLoad must run before
 * the child can reach this view model, and Dispose removes the static theme handler.
 */
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.UI.ViewModels.Complex;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Media;

namespace Client.UI.ViewModels;

[POCOViewModel]
public class ComplexOrderTicketWindowViewModel : StateAwareViewModel, ISupportOpenTicketCommand, ISupportWindowTitle, IDisposable
{
    public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; } = null!;
    public virtual TicketSettings ts { get; set; } = null!;
    public virtual bool IsModify { get; set; }
    public bool IsShowStockLeg { get; set; }

    /// <summary>
    /// Captures the initial Height (410) in the constructor, so every resize starts from the same
    /// base.
    /// </summary>
    private double DefaultHeight { get; set; }
    public double StockLegHeight { get; set; }

    /// <summary>
    /// Read once from the ticket settings when the view model is created.
    /// </summary>
    public bool IsConfirmationMessageboxAllowed { get; set; } =
        Managers.Settings.Instance.ComplexOrderTicketSettings.IsConfirmationMessageboxAllowed;

    public virtual ComplexOrderQuickEntryViewModel ComplexOrderQuickEntryViewModel { get; set; } =
        ViewModelSource.Create<ComplexOrderQuickEntryViewModel>(() => new ComplexOrderQuickEntryViewModel());


    public virtual string BaseTitle => "Complex Ticket";

    public virtual string WindowTitle { get; set; } = null!;
    public virtual SizeToContent SizeToContent { get; set; } = SizeToContent.Height;
    public virtual double Height { get; set; } = 410;

    public virtual RoutedEventArgs? ColorArgs { get; set; }

    public virtual Color SavedSymbolLinkedColor { get; set; }

    public ComplexOrderTicketWindowViewModel()
    {
        DefaultHeight = Height;
        StockLegHeight = 60;
        Name = "ComplexOrderTicketWindowViewModel";
        WindowTitle = BaseTitle;
        ts = Managers.Settings.Instance.ComplexOrderTicketSettings.TicketSettings;
        // Setting Height and then Manual raises two change notifications through the POCO proxy,
        // so a bound window fits its content and then returns to manual sizing.
        SizeToContent = SizeToContent.Height;
        SizeToContent = SizeToContent.Manual;

        // The weak event manager keeps the settings object from holding this view model alive
        // after its window closes.
        if (Managers.Settings.Instance.ComplexOrderTicketSettings.WindowFontSettings is INotifyPropertyChanged notifyProperty)
            PropertyChangedEventManager.AddHandler(notifyProperty, NotifyProperty_PropertyChanged, string.Empty);
        ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
    }

    public void OnLoad()
    {
        // Lets the quick-entry child reach this ticket; this link is set on load, not in the
        // constructor.
        ComplexOrderQuickEntryViewModel.ParentViewModel = this;
        AdjustWindowSize();
    }

    private void ThemeManager_ApplicationThemeChanged(DependencyObject sender, ThemeChangedRoutedEventArgs e)
    {
        AdjustWindowSize();
    }

    /// <summary>
    /// Called when the window closes; the static theme event would otherwise keep this view model
    /// alive.
    /// </summary>
    public void Dispose()
    {
        ThemeManager.ApplicationThemeChanged -= ThemeManager_ApplicationThemeChanged;
    }

    private void NotifyProperty_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        AdjustWindowSize();
    }

    private void AdjustWindowSize()
    {
        SizeToContent = SizeToContent.Height;
        SizeToContent = SizeToContent.Manual;
        // Starting from DefaultHeight on each call keeps repeated calls from stacking: with the
        // stock leg shown the height is 410 + 60 = 470, and with it hidden the height is 410.
        Height = DefaultHeight;
        if (IsShowStockLeg)
        {
            Height += StockLegHeight;
        }
    }

    public void Change(RoutedEventArgs args)
    {
        // Keeps the whole event so that GetState can later read the colour from the editor that
        // raised it.
        ColorArgs = args;
    }

    public override ExpandoObject GetState()
    {
        dynamic state = base.GetState();
        // Stores the colour of the editor that raised the last change; with no colour change, the
        // restored SavedSymbolLinkedColor, or null if none was restored.
        state.SymbolLinkedColor = ((PopupColorEdit)ColorArgs?.Source!)?.Color
            ?? (SavedSymbolLinkedColor != default(Color) ? SavedSymbolLinkedColor : (Color?)null);
        state.IsShowStockLeg = IsShowStockLeg;
        return state;
    }

    public override void SetState(ExpandoObject state)
    {
        base.SetState(state);
        // An absent or empty colour leaves SavedSymbolLinkedColor as it was.
        string? colorString = state.GetValueOrDefault<string>("SymbolLinkedColor");
        if (!string.IsNullOrEmpty(colorString))
        {
            SavedSymbolLinkedColor = (Color)ColorConverter.ConvertFromString(colorString);
        }

        IsShowStockLeg = state.GetValueOrDefault<bool>("IsShowStockLeg");
        // Re-applies the height so that a restored stock leg takes effect at once.
        AdjustWindowSize();
    }
}
