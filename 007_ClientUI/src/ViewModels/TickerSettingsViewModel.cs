/*
 * Lets the user edit the position ticker's colours in a flyout and then save them or restore the
 * defaults. The constructor clones the shared settings into posSettings, so edits stay there until
 * PreSave or Reset writes them into the shared TickerSettingManager instance. Both then persist
 * the settings, tell the parent SymbolTickerViewModel to apply them and close the flyout. That
 * parent must be set first, through ParentViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;


using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;

using Client.UI.Settings;
using Client.UI.Managers;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class TickerSettingsViewModel : ISupportParentViewModel
    {
        #region pro poperities
        public virtual TickerSetting Tickersettings { get; set; }
        public virtual object ParentViewModel { get; set; }
        public virtual FlyoutViewModel FlyoutContext { get; set; }
        /// <summary>
        /// Working copy of the position ticker settings; changes to it do not touch the shared
        /// settings until PreSave or Reset runs.
        /// </summary>
        public virtual PositionTickerSettings posSettings { get; set; }
        /// <summary>
        /// Set only when the parent is a SymbolTickerViewModel; PreSave and Reset call it without a
        /// null check.
        /// </summary>
        private SymbolTickerViewModel symbolTickerVM;
        #endregion pro poperities

        public TickerSettingsViewModel()
        {            
            Tickersettings = TickerSettingManager.Instance;
            // Cloning means that closing the flyout without saving leaves the shared settings as
            // they were.
            posSettings = (PositionTickerSettings)((ICloneable)Tickersettings.PosTickerSettings).Clone();
        }

        #region support for INotifyPropertyChanged
        /// <summary>
        /// support for INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper method that raises PropertyChanged event
        /// </summary>
        /// <param name="property"></param>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion //support for INotifyPropertyChanged

        /// <summary>
        /// The DevExpress POCO proxy calls this when ParentViewModel changes. A parent of any other
        /// type leaves symbolTickerVM and FlyoutContext unchanged.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel == null) return;
            var parentVM = ParentViewModel as SymbolTickerViewModel;
            if(parentVM != null)
            {
                symbolTickerVM = parentVM;
                this.FlyoutContext = parentVM.FlyoutDataContext;
            }
        }
        
		public static TickerSettingsViewModel Create()
		{
			// ViewModelSource builds the POCO proxy that gives the virtual properties change
			// notification and the OnParentViewModelChanged callback; a plain new would not.
			return ViewModelSource.Create(() => new TickerSettingsViewModel());
		}

        /// <summary>
        /// Copies only the six colour properties back, then serializes, then calls ApplyChanges so
        /// the ticker refreshes from the updated shared settings.
        /// </summary>
        public void PreSave()
        {
            Tickersettings.PosTickerSettings.SymbolForeground = posSettings.SymbolForeground;
            Tickersettings.PosTickerSettings.ProfitForeground = posSettings.ProfitForeground;
            Tickersettings.PosTickerSettings.LossForeground = posSettings.LossForeground;
            Tickersettings.PosTickerSettings.PrintBackground = posSettings.PrintBackground;
            Tickersettings.PosTickerSettings.LongBackground = posSettings.LongBackground;
            Tickersettings.PosTickerSettings.ShortBackground = posSettings.ShortBackground;
            TickerSettingManager.Serialize();
            symbolTickerVM.ApplyChanges();
            FlyoutContext.IsOpen = false;
        }

        public void Reset()
        {
            // The chained assignment gives the copy and the shared instance the same default, so
            // the editor also shows the reset value.
            Tickersettings.PosTickerSettings.SymbolForeground = posSettings.SymbolForeground = "#FFFF8C00";//orange
            Tickersettings.PosTickerSettings.ProfitForeground = posSettings.ProfitForeground = "#FF16B901";//green
            Tickersettings.PosTickerSettings.LossForeground = posSettings.LossForeground = "#FFFF5B4F";//red
            Tickersettings.PosTickerSettings.PrintBackground = posSettings.PrintBackground = "#00FFFFFF";// transparent
            Tickersettings.PosTickerSettings.LongBackground = posSettings.LongBackground = "#FF24390F";//dark green
            Tickersettings.PosTickerSettings.ShortBackground = posSettings.ShortBackground = "#FF481F1C";//dark red
            TickerSettingManager.Serialize();
            symbolTickerVM.ApplyChanges();
            FlyoutContext.IsOpen = false;
        }
    }
}
