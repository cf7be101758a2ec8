/*
 * Shows a DevExpress themed warning box whose first button counts down once per second and calls
 * CloseMessageBox when the count runs out. Show only builds an instance, and the private
 * constructor does all the work: it starts a one-second DispatcherTimer, builds the buttons, waits
 * in ThemedMessageBox.Show, and then maps the chosen command back to a MessageResult. The first
 * button's UICommand is kept in _okButtonCommand so that each timer tick can rewrite its caption.
 * Results are found by matching caption text, so the captions in GetUiCommands and the checks in
 * GetMessageResult must change together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Threading;
using NLog;


namespace Client.UI.Services
{
    public sealed partial class AutoClosingMessageBoxService
    {
        readonly MessageResult _result;
        readonly string _caption;
        /// <summary>
        /// Decremented on every tick; it always holds the number shown in the first button's
        /// caption.
        /// </summary>
        int _timeoutInSeconds;
        readonly MessageResult _defaultResult;

        /// <summary>
        /// The first button of whichever set GetUiCommands builds ("OK" or "Yes"). The tick handler
        /// rewrites its caption and needs it to be non-null.
        /// </summary>
        UICommand _okButtonCommand;
        /// <summary>
        /// Win32 WM_CLOSE message id, the message that asks a window to close.
        /// </summary>
        const int WM_CLOSE = 0x10;

        public static MessageResult Show(string text, string caption, int timeoutInSeconds, MessageButton buttons = MessageButton.OK, MessageResult defaultResult = MessageResult.OK)
        {
            var dialog = new AutoClosingMessageBoxService(text, caption, timeoutInSeconds, buttons, defaultResult);

            // The constructor has already shown and closed the box, so the result is ready here.
            return dialog._result;
        }

        private AutoClosingMessageBoxService(string text, string caption, int timeoutInSeconds, MessageButton buttons, MessageResult defaultResult)
        {
            _logger.Info("Message:{messageText}\n -Options:{buttons}", text, buttons);

            _caption = caption;
            _timeoutInSeconds = timeoutInSeconds;
            _defaultResult = defaultResult;

            // The timer starts before the box is shown. Its first tick runs on this dispatcher a
            // second later, and by then GetUiCommands, which is evaluated as an argument below,
            // has set _okButtonCommand.
            _autoCloseTimer.Tick += OnAutoCloseTimerOnTick;
            _autoCloseTimer.Start();

            var result = ThemedMessageBox.Show(text, GetUiCommands(buttons), null, caption, MessageBoxImage.Warning, false, MessageBoxOptions.ServiceNotification, WindowStartupLocation.CenterOwner);

            // A null command yields _defaultResult.
            _result = GetMessageResult(result);

            // Stopping and unhooking the timer after the box returns keeps later ticks from
            // rewriting a caption that is no longer shown.
            _autoCloseTimer.Stop();
            _autoCloseTimer.Tick -= OnAutoCloseTimerOnTick;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the logger and timer already
        /// exist there even though they are declared below it.
        /// </summary>
        readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientUILogger");
        readonly DispatcherTimer _autoCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        private void OnAutoCloseTimerOnTick(object sender, EventArgs args)
        {
            // Keeps the text before the first space and appends the decremented count. With 3
            // seconds, "OK (3)" becomes "OK (2)", then "OK (1)", then "OK (0)", and
            // CloseMessageBox runs on the third tick. A timeout of 0 or less closes on the first
            // tick.
            _okButtonCommand.Caption = _okButtonCommand.Caption.ToString().Split(' ')[0] + $" ({--_timeoutInSeconds})";

            if (_timeoutInSeconds < 1)
            {
                CloseMessageBox();
            }
        }

        /// <summary>
        /// Captions are checked in the order OK, Cancel, Yes, NO. A counted caption such as "Yes
        /// (2)" still matches by substring, and anything unmatched falls back to _defaultResult.
        /// </summary>
        MessageResult GetMessageResult(UICommand button)
        {
            if (button == null)
            {
                return _defaultResult;
            }
            else if (button.Caption.ToString().Contains("OK"))
            {
                return MessageResult.OK;
            }
            else if (button.Caption.ToString().Contains("Cancel"))
            {
                return MessageResult.Cancel;
            }
            else if (button.Caption.ToString().Contains("Yes"))
            {
                return MessageResult.Yes;
            }
            else if (button.Caption.ToString().Contains("NO"))
            {
                // Matches the upper-case "NO" caption built in GetUiCommands, not "No".
                return MessageResult.No;
            }
            else
            {
                return _defaultResult;
            }
        }

        /// <summary>
        /// In every supported set the first button carries the countdown and becomes
        /// _okButtonCommand. Other MessageButton values throw ArgumentOutOfRangeException.
        /// </summary>
        IEnumerable<UICommand> GetUiCommands(MessageButton messageButton)
        {
            List<UICommand> commands = new List<UICommand>();
            switch (messageButton)
            {
                case MessageButton.OK:
                    _okButtonCommand = new UICommand { Caption = $"OK ({_timeoutInSeconds})" };
                    commands.Add(_okButtonCommand);
                    break;
                case MessageButton.OKCancel:
                    _okButtonCommand = new UICommand { Caption = $"OK ({_timeoutInSeconds})" };
                    commands.Add(_okButtonCommand);
                    commands.Add(new UICommand { Caption = "Cancel", IsCancel = true });
                    break;
                case MessageButton.YesNoCancel:
                    _okButtonCommand = new UICommand { Caption = $"Yes ({_timeoutInSeconds})" };
                    commands.Add(_okButtonCommand);
                    commands.Add(new UICommand { Caption = "NO" });
                    commands.Add(new UICommand { Caption = "Cancel", IsCancel = true });
                    break;
                case MessageButton.YesNo:
                    _okButtonCommand = new UICommand { Caption = $"Yes ({_timeoutInSeconds})" };
                    commands.Add(_okButtonCommand);
                    commands.Add(new UICommand { Caption = "NO" });
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(messageButton), messageButton, null);
            }
            return commands;
        }

        #region native messagebox close button

        /// <summary>
        /// user32 imports: FindWindow looks up a top-level window by class and title, and
        /// SendMessage delivers a message such as WM_CLOSE to it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Find messagebox by caption
        /// <summary>
        /// Same FindWindow entry point, declared so that IntPtr.Zero can be passed as the class and
        /// the window is found by caption alone.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindowByCaption(IntPtr zeroOnly, string lpWindowName);
        #endregion
    }
}
