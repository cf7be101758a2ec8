/*
 * Holds the order message and keyboard shortcuts for the stock locate window; Onload fetches the
 * application-wide shortcuts from HotkeyManager.
 */
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Managers;
using System;

using DevExpress.Mvvm.DataAnnotations;


namespace Client.UI.ViewModels
{

    [POCOViewModel]
    public class StockLocateWindowViewModel : StateAwareViewModel, IOrderAwareViewModel
    {
        #region Properties

        public virtual System.Windows.Input.InputBindingCollection MyInputBindings { get; set; }
        public BindableOEMessage OrderInfo { get; set; } = new BindableOEMessage();

        #endregion

        #region Method(s)

        public void Onload()
        {
            // Each call replaces the bindings, so they match HotkeyManager at load time.
            MyInputBindings = HotkeyManager.Instance.GetAppShortCuts();
        }

        #endregion
    }
}
