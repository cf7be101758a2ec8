/*
 * Window view model that exposes the app's shortcut bindings and a window title as generated
 * properties, and extends the base state snapshot by adding the title; restoring state is left to
 * the base class.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Input;
using Client.UI.Managers;
using DevExpress.Mvvm.CodeGenerators;

namespace Client.UI.ViewModels
{
    [GenerateViewModel()]
    public partial class PortfolioSummaryWindowViewModel : StateAwareViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings are fetched from the hotkey manager singleton when the view model is
        /// constructed.
        /// </summary>
        [GenerateProperty()]
        InputBindingCollection _myInputBindings = HotkeyManager.Instance.GetAppShortCuts();

        [GenerateProperty()] 
        string _windowTitle = "Portfolio Summary";

        public PortfolioSummaryWindowViewModel()
        {
            Name = nameof(PortfolioSummaryWindowViewModel);
        }
        public override ExpandoObject GetState()
        {
            // The null-forgiving operator assumes the base always returns a state object.
            dynamic obj = base.GetState()!;

            obj.WindowTitle = WindowTitle;
            return obj;
        }

        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Change(RoutedEventArgs args)
        {
        }

        /// <summary>
        /// The null-conditional invoke skips raising when nothing is subscribed.
        /// </summary>
        protected void RaisePropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);



    }
}
