/*
 * Runs the settings dialog as an edit on the shared Settings.Instance. Loaded opens the edit,
 * SaveSettings commits it and saves to the server, and CancelSettings rolls it back. dialogResult
 * records which way the dialog ended, so Unloaded can roll back an edit left open.
 */
#region

using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Services;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

using NLog;

using System;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Client.UI.ViewModels
{
    using Settings = Client.UI.Managers.Settings;

    [POCOViewModel]
    public class SettingWindowViewModel : StateAwareViewModel
    {
        #region Instance(s)

        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        #endregion

        #region Variable(s)

        /// <summary>
        /// The field is static, so all instances share one service, and each new instance replaces
        /// it.
        /// </summary>
        private static CustomMessageBoxService MessageBoxService;

        #endregion

        #region Initializer(s)

        public SettingWindowViewModel()
        {
            tabIndex = 0;
            RestoreAllSettings = new Subject<CommandInfo>();
            MessageBoxService = new CustomMessageBoxService();
        }

        #endregion

        #region Properties

        public int tabIndex { get; set; }

        /// <summary>Dialog Box result</summary>
        public MessageBoxResult dialogResult { get; set; }

        public virtual Subject<CommandInfo> RestoreAllSettings { get; set; }

        #endregion

        #region Method(s)

        /// <summary>
        /// Forwards the command to every current subscriber of RestoreAllSettings; with no
        /// subscribers the call has no effect.
        /// </summary>
        public void ResetDefaultValue(CommandInfo commandInfo)
        {
            RestoreAllSettings.OnNext(commandInfo);
        }

        public async void SaveSettings()
        {
            Settings.Instance.EndEdit();
            // This is set before the save is awaited, so if Unloaded runs while the server save is
            // pending, it will not cancel the committed edit.
            dialogResult = MessageBoxResult.OK;
            if (!await Settings.Instance.SaveSettingsAsync())
            {
                MessageBoxService.ShowMessage("Settings could not be saved on server.");
            }
            // This entry is written whether or not the server save succeeded.
            _logger.Info("{Class} : {Method}, Saved Settings.", nameof(SettingWindowViewModel), nameof(SaveSettings));
        }

        /// <summary>Method to cancel Settings editor.</summary>
        public void CancelSettings()
        {
            Settings.Instance.CancelEdit();
            dialogResult = MessageBoxResult.Cancel;
            _logger.Info("{Class} : {Method}, Canceled Save Settings.", nameof(SettingWindowViewModel), nameof(CancelSettings));
        }

        public void Loaded()
        {
            Settings.Instance.BeginEdit();
        }

        public void Unloaded()
        {
            // None is the enum default, so it holds only if neither SaveSettings nor
            // CancelSettings ran; closing the window any other way rolls back the open edit.
            if (dialogResult == MessageBoxResult.None)
            {
                CancelSettings();
            }
        }

        public void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Space is marked handled so it never reaches controls in the dialog, and every other
            // key passes through.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
            e.Handled = false;
        }

        #endregion
    }
}
