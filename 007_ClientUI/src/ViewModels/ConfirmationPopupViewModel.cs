/*
 * Backs the content of the confirmation popup. When a ConfirmationPopupWindowViewModel parent is
 * set, it copies that parent's warning text, selection flag and confirmation list. On Yes it hands
 * the list back, reports a true result and closes the window if one is attached. A parent of any
 * other type is ignored.
 */
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Client.UI.ViewModels;

[POCOViewModel]
public class ConfirmationPopupViewModel : ISupportParentViewModel
{
    public virtual ImageSource QuestionImage { get; set; }
    public virtual ObservableCollection<AccountConfirmation> Confirmations { get; set; } = new();
    public virtual ShowSearchPanelMode ShowSearchPanel { get; set; }
    public virtual object ParentViewModel { get; set; }
    public virtual string WarningText { get; set; }

    public virtual bool IsSelectionAllowed { get; set; } = true;

    public ConfirmationPopupViewModel()
    {
        Initializer();
    }

    private void Initializer()
    {
        const string svgSource = "pack://application:,,,/" +
                                 "DevExpress.Xpf.Core.v22.1;component/" +
                                 "Core/Window/Icons/Question_48x48.svg";

        SvgImageSourceExtension svgExtension = new SvgImageSourceExtension
        {
            Uri = new Uri(svgSource),
        };

        // Resolves the question icon once, with no service provider.
        QuestionImage = (ImageSource)svgExtension.ProvideValue(null!);
    }

    /// <summary>
    /// The POCO proxy calls this whenever ParentViewModel is assigned.
    /// </summary>
    protected virtual void OnParentViewModelChanged()
    {
        if (ParentViewModel is not null)
            if (ParentViewModel is ConfirmationPopupWindowViewModel vm)
            {
                WarningText = vm.WarningText;
                IsSelectionAllowed = vm.IsSelectionAllowed;
                // The search panel is shown only when selection is allowed.
                ShowSearchPanel = IsSelectionAllowed
                    ? ShowSearchPanelMode.Always
                    : ShowSearchPanelMode.Never;
                // Shares the parent's collection instance and does not copy it.
                Confirmations = vm.Confirmations;
            }
    }

    /// <summary>
    /// The generated POCO type supplies the actual window service.
    /// </summary>
    public virtual ICurrentWindowService WindowService => null!;

    public virtual void Yes()
    {
        if (ParentViewModel is not null)
            if (ParentViewModel is ConfirmationPopupWindowViewModel vm)
            {
                vm.Confirmations = Confirmations;
                vm.OnDialogFinished(true);

                // Closing is skipped when no window is attached to the service.
                if (WindowService is CurrentWindowService currentWindowService &&
                    currentWindowService.ActualWindow is not null)
                    WindowService.Close();
            }
    }
}
