/*
 * Holds the warning text, confirmation list and selection flag that the popup content reads, and
 * reports the dialog's outcome through DialogFinished. Changes to the popup font settings reset
 * the sizing so the window fits its content again.
 */
using Client.UI.CustomEvents;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Client.UI.ViewModels;

[POCOViewModel]
public class ConfirmationPopupWindowViewModel : StateAwareViewModel
{
    public event EventHandler<GetDataFromDialogueEventArgs>? DialogFinished;
    public virtual SizeToContent sizeToContent { get; set; } = SizeToContent.WidthAndHeight;
    public virtual string WarningText { get; set; }
    public virtual ObservableCollection<AccountConfirmation> Confirmations { get; set; } = new();

    public virtual bool IsSelectionAllowed { get; set; } = true;

    public ConfirmationPopupWindowViewModel()
    {
        sizeToContent = SizeToContent.WidthAndHeight;
        if (Managers.Settings.Instance.GeneralSettings.PopupFontSettings is INotifyPropertyChanged notifyProperty)
            notifyProperty.PropertyChanged += NotifyProperty_PropertyChanged;
    }

    private void NotifyProperty_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        sizeToContent = SizeToContent.WidthAndHeight;
    }

    public void OnDialogFinished(bool DialogResult)
    {
        // Sends the result together with the current list, which Yes has just written back.
        DialogFinished?.Invoke(this, new GetDataFromDialogueEventArgs(DialogResult, Confirmations));
    }
}
