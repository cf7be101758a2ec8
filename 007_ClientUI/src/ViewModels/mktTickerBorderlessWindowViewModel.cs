/*
 * Backs a borderless window that shows one market ticker. Its ticker type comes from the parent
 * view model, from direct assignment or from saved state. Each change looks the type up in
 * MktTickerSettingManager to set the title, and saved state is applied only for a type that still
 * has a settings entry.
 */
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Managers;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Dynamic;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class mktTickerBorderlessWindowViewModel: StateAwareViewModel, ISupportParentViewModel
    {
        public virtual object ParentViewModel { get; set; }
        public virtual string WindowTitle { get; set; } = "Ticker";
        public virtual string TickerTypeParameter { get; set; }
        public virtual DevExpress.Xpf.Core.ThemedWindow Window { get; set; }

        public mktTickerBorderlessWindowViewModel()
        {
            Name = "mktTickerBorderlessWindowViewModel";
        }

        /// <summary>
        /// Called by the POCO convention when ParentViewModel changes. The parent's ToString() is
        /// used as the ticker type.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel != null)
            {
                TickerTypeParameter = this.ParentViewModel.ToString();
                SetWindowTitle(TickerTypeParameter);
            }
        }

        protected virtual void OnTickerTypeParameterChanged()
        {
                SetWindowTitle(TickerTypeParameter);
            
        }
        
        /// <summary>
        /// When no entry matches, the title keeps its previous value, which starts as "Ticker".
        /// </summary>
        public void SetWindowTitle(string TickerType)
        {
            var tickerSetting = MktTickerSettingManager.Instance.Find(x => x.TickerType == TickerType);
            if (tickerSetting != null)
            {
                WindowTitle = tickerSetting.TickerName;
            }
        }

        public override ExpandoObject GetState()
        {
            ExpandoObject window = base.GetState();
            
            // Saved so that SetState can reopen the same ticker.
            window.AddOrUpdate("TickerTypeParameter", TickerTypeParameter);
            return window;
        }

        public override void SetState(ExpandoObject state)
        {
            var tickerType =state.GetValueOrDefault<string>("TickerTypeParameter");           
            // The type and the base window state are restored only when the saved type still has a
            // settings entry.
            if (tickerType != null && MktTickerSettingManager.Instance.Find(x => x.TickerType == tickerType) != null)
            {
                TickerTypeParameter = tickerType;
                base.SetState(state);
            }

            // If the saved type has no settings entry, the window is closed, but only once OnLoad
            // has supplied it.
            if (MktTickerSettingManager.Instance.Find(x => x.TickerType == tickerType) == null && Window != null)
            {
                Window.Close();
            }
        }

        public void OnLoad(object obj)
        {
            // The as cast leaves Window null when the argument is not a ThemedWindow.
            this.Window = obj as DevExpress.Xpf.Core.ThemedWindow;
        }
    }
}
