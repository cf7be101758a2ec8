/*
 * Acts as a WPF command that sends hot-button actions to a HotButtonViewModel. Execute expects a
 * CommandInfo whose first argument is the HBSettings to act on, and it picks the view model method
 * by the command string. A command string not listed in the switch does nothing.
 */
using DevExpress.Mvvm;
using Client.UI.Data;
using Client.UI.Settings;
using System;
using System.Windows;
using System.Windows.Input;

namespace Client.UI.ViewModels
{
    class HBUpdate : ICommand
    {
        private HotButtonViewModel HBVM;
        private IMessageBoxService MessageBoxService;
        private BindableOEMessage OrderInfo = new BindableOEMessage();
        private L1Quote QuoteData;
        public HBUpdate(HotButtonViewModel _HBVM, BindableOEMessage msg, IMessageBoxService messageBox, Client.UI.Data.L1Quote Qinfo)
        {
            HBVM = _HBVM;
            OrderInfo = msg;
            MessageBoxService = messageBox;
            QuoteData = Qinfo;
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }
        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own input and focus triggers, although CanExecute returns true every time.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public void Execute(object parameter)
        {
            CommandInfo cmdInfo = parameter as CommandInfo;
            HBSettings Hb = (HBSettings)cmdInfo.Args[0];
            switch (cmdInfo.Command)
            {
                case "SaveHB":
                    HBVM.AddButtons(Hb, Hb.HBAlignment, false);
                    break;
                case "EditHB":
                    HBVM.EditHB(Hb, false);
                    break;
                case "RemoveHB":
                    HBVM.RemoveHB(Hb, false);
                    break;
                case "NewOrdBumpButton":
                    HBVM.CreateOrder(Hb);
                    break;
                // Down and Up both call ModifyOrder and differ only in the flag, which is false
                // for Down and true for Up.
                case "Down":
                    HBVM.ModifyOrder(Hb, false);
                    break;
                case "Up":
                    HBVM.ModifyOrder(Hb, true);
                    break;
            }
        }
    }
}
