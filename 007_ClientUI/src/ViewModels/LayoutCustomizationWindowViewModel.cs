/*
 * Window-level view model for the customization dialog. It holds the title and the UniqueKey that
 * the child LayoutCustomizationViewModel copies.
 */
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Messages;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class LayoutCustomizationWindowViewModel : ISupportWindowTitle
    {
        public virtual string BaseTitle => "Customization Window";
        public virtual string WindowTitle { get; set; }
        public virtual Guid UniqueKey { get; set; }

        public LayoutCustomizationWindowViewModel()
        {
            WindowTitle = BaseTitle;
        }
        public void OnClosed()
        {
            // On close it sends a CustomizationStatusMessage with false, using the Guid itself as
            // the token.
            Messenger.Default.Send(new CustomizationStatusMessage(false), UniqueKey);
        }
    }
}
