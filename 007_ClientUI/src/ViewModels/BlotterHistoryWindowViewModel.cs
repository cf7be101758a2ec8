/*
 * Holds the bindable state of the historical orders blotter window: its title, the app hotkey
 * bindings, a routed color event argument and a saved symbol-linked color. Each property raises
 * PropertyChanged only when its value actually changes, using one cached event-args instance per
 * property. The constructor loads the shared shortcuts once. GetState and SetState add the window
 * title to the base class's saved state, so the title persists alongside whatever the base stores.
 */
using Client.Global;
using Client.LibBO;
using Client.UI.Managers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Client.Global.Extensions;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// View model for the history blotter window
    /// </summary>
    [GenerateViewModel]
    public class BlotterHistoryWindowViewModel : StateAwareViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        [GenerateProperty]
        private string _windowTitle = "Historical Orders";        
        [GenerateProperty]
        private InputBindingCollection _myInputBindings;
        [GenerateProperty]
        private RoutedEventArgs _colorArgs;
        [GenerateProperty]
        private Color _savedSymbolLinkedColor;

        /// <summary>
        /// These cached args are reused by every setter call, so raising a change allocates
        /// nothing; each string must match its property's name exactly or bound views will not
        /// refresh.
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs WindowTitleChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("WindowTitle");
        private static System.ComponentModel.PropertyChangedEventArgs MyInputBindingsChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("MyInputBindings");
        private static System.ComponentModel.PropertyChangedEventArgs ColorArgsChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("ColorArgs");
        private static System.ComponentModel.PropertyChangedEventArgs SavedSymbolLinkedColorChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("SavedSymbolLinkedColor");

        /// <summary>
        /// Constructor
        /// </summary>
        public BlotterHistoryWindowViewModel()
        {
            // Assigned through the property rather than the field, so listeners get a
            // MyInputBindings change notification.
            this.MyInputBindings = Managers.HotkeyManager.Instance.GetAppShortCuts();
            Name = "BlotterHistoryWindowViewModel";          
        }

        /// <inheritdoc/>
        public override ExpandoObject GetState()
        {
            // Extends the base memento instead of building a new one, so the keys the base class
            // saves are kept and WindowTitle is added beside them.
            dynamic memento = base.GetState();
            memento.WindowTitle = WindowTitle;
            return memento;
        }

        /// <inheritdoc/>
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
            // Reads the same key GetState writes; the fallback matches the field's initial value,
            // so a state saved without a title restores the default text.
            WindowTitle = state.GetValueOrDefault<string>("WindowTitle", "Historical Orders");
        }

        /// <inheritdoc/>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        
        /// <summary>
        /// The null-conditional call makes raising safe when nothing has subscribed yet.
        /// </summary>
        protected void RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        public string WindowTitle
        {
            get
            {
                return this._windowTitle;
            }

            set
            {
                // Assigning the current value again returns early, so no notification fires and
                // bindings are not re-evaluated needlessly.
                if (object.Equals(this._windowTitle, value))
                {
                    return;
                }

                this._windowTitle = value;
                this.RaisePropertyChanged(BlotterHistoryWindowViewModel.WindowTitleChangedEventArgs);
            }
        }

        public InputBindingCollection MyInputBindings
        {
            get
            {
                return this._myInputBindings;
            }

            set
            {
                if (object.Equals(this._myInputBindings, value))
                {
                    return;
                }

                this._myInputBindings = value;
                this.RaisePropertyChanged(BlotterHistoryWindowViewModel.MyInputBindingsChangedEventArgs);
            }
        }

        public RoutedEventArgs ColorArgs
        {
            get
            {
                return this._colorArgs;
            }

            set
            {
                if (object.Equals(this._colorArgs, value))
                {
                    return;
                }

                this._colorArgs = value;
                this.RaisePropertyChanged(BlotterHistoryWindowViewModel.ColorArgsChangedEventArgs);
            }
        }

        public Color SavedSymbolLinkedColor
        {
            get
            {
                return this._savedSymbolLinkedColor;
            }

            set
            {
                // Color is a struct, so object.Equals boxes both values and compares channels;
                // setting an identical color, e.g. the same ARGB 255,0,128,0, raises nothing.
                if (object.Equals(this._savedSymbolLinkedColor, value))
                {
                    return;
                }

                this._savedSymbolLinkedColor = value;
                this.RaisePropertyChanged(BlotterHistoryWindowViewModel.SavedSymbolLinkedColorChangedEventArgs);
            }
        }
        
    }
}
