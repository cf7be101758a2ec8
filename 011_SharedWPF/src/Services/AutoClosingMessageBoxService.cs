/*
 * Builds buttons from the MessageButton choice and shows them in a themed modal box. While the box
 * is open, a one-second DispatcherTimer rewrites the default button's caption with the seconds
 * left and closes the box when the count reaches zero. The timer ticks on the calling thread's
 * dispatcher, which the modal box keeps pumping. The Tag of the command the user picks, a
 * MessageResult, is returned.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using NLog;
using Shared.WPF.Services.Interfaces;

namespace Shared.WPF.Services
{
    /// <summary>
    /// A modal themed message box that closes itself after the timeout; the default button counts
    /// the seconds down, and a box closed by the timer (or without a button) gives defaultResult.
    /// </summary>
    public class AutoClosingMessageBoxService : IAutoClosingMessageBoxService
    {
        private readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);

        public MessageResult Show(string text, string caption, MessageButton button = MessageButton.OK, MessageResult defaultResult = MessageResult.OK, int timeoutInSeconds = 5)
        {
            _logger.Info("Message: {text}, Available selections: {button}", text, button);

            var commands = GetUiCommands(button);
            // If defaultResult has no button, for example Cancel with YesNo, the first button
            // (Yes) gets the countdown, but a box closed by the timer still returns Cancel.
            var defaultCommand = commands.FirstOrDefault(x => (MessageResult)x.Tag == defaultResult) ?? commands[0];
            // The plain caption is kept so that each tick builds "OK (4)" from "OK" instead of
            // adding one suffix after another.
            var defaultCaption = defaultCommand.Caption;
            var secondsLeft = timeoutInSeconds;
            defaultCommand.Caption = $"{defaultCaption} ({secondsLeft})";

            // DispatcherTimer ticks keep arriving while the modal box runs its own message loop.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, args) =>
            {
                // Decrement first: with a 5-second timeout the first tick shows 4 and the fifth
                // shows 0 and closes the box. A timeout of 0 or less closes it on the first tick.
                defaultCommand.Caption = $"{defaultCaption} ({--secondsLeft})";
                if (secondsLeft < 1)
                {
                    timer.Stop();
                    // The box is taken to be the first open window whose Title equals caption. If
                    // none matches, nothing is closed and the box stays open.
                    Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.Title == caption)?.Close();
                }
            };
            timer.Start();

            var result = ThemedMessageBox.Show(text, commands, defaultCommand, caption, MessageBoxImage.Warning, false, MessageBoxOptions.None, WindowStartupLocation.CenterScreen);
            // Covers a user who answers before the count runs out, so that no further tick runs
            // after the box has gone.
            timer.Stop();

            // Closing by the timer or by the window's close button picks no command, so
            // defaultResult is returned.
            var messageResult = result?.Tag is MessageResult selected ? selected : defaultResult;
            _logger.Info("User selected: {messageResult}", messageResult);
            return messageResult;
        }

        private static List<UICommand> GetUiCommands(MessageButton button)
        {
            // Any other MessageButton value throws before a box is shown.
            var results = button switch
            {
                MessageButton.OK => new[] { MessageResult.OK },
                MessageButton.OKCancel => new[] { MessageResult.OK, MessageResult.Cancel },
                MessageButton.YesNo => new[] { MessageResult.Yes, MessageResult.No },
                MessageButton.YesNoCancel => new[] { MessageResult.Yes, MessageResult.No, MessageResult.Cancel },
                _ => throw new ArgumentOutOfRangeException(nameof(button), button, null)
            };

            // Only the Cancel button is marked IsCancel, so only the OKCancel and YesNoCancel sets
            // have a button that Esc chooses.
            return results.Select(x => new UICommand { Caption = x.ToString(), Tag = x, IsCancel = x == MessageResult.Cancel }).ToList();
        }
    }
}
