/*
 * Keeps the in-memory hot button collection, keyed by name, in step with the list
 * HBSettingsManager loads from and saves to XML. Each add, update or remove changes the keyed
 * collection and rewrites the whole file. Add and remove also change the persisted list, and each
 * then raises CollectionModifiedEvent with the action. Instance creates the single manager under
 * _lock, which AddItem also holds while it changes both collections.
 */
using Client.Global.CustomCollections;
using Client.UI.Data;
using Client.UI.Settings;
using NLog;
using System;

namespace Client.UI.Managers
{
    public class HBManager
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        private static HBManager Manager;
        private static object _lock = new object();
        public ObservableKeyedCollection<string, HBSettings> MainHotButtonsList;
        public delegate void CollectionModifydelegate(HBSettings hBSettings, ActionArg arg);
        /// <summary>
        /// Raised after the file is written, with the settings passed in and Add, Modify or Remove.
        /// </summary>
        public event CollectionModifydelegate CollectionModifiedEvent;
        public static HBManager Instance
        {
            get
            {
                lock (_lock)
                {
                    if (Manager == null)
                    {
                        Manager = new HBManager();
                    }
                }
                return Manager;
            }
        }
        private HBManager()
        {

                MainHotButtonsList = new ObservableKeyedCollection<string, HBSettings>(x => x.HBName.ToString());
            // Copies the persisted list and skips any name already present, so when names repeat
            // the first entry in the file wins.
            foreach (var  item in HBSettingsManager.Instance)
            {
                if (!MainHotButtonsList.Contains(item.HBName))
                {
                    MainHotButtonsList.Add(item);
                }
            }

        }

        public void AddItem(HBSettings settings)
        {
            _logger.Info("{Class} : {Method}, Adding new {HBBtnType} hot button = {FaceText}.", nameof(HBManager), nameof(HBManager), settings.HBBtnType, settings.FaceText);
            lock (_lock)
            {
                // CommType is forced to "0" before the settings are stored or written, as
                // UpdateItem also does.
                settings.HBAttributes.CommType = "0";
                MainHotButtonsList.Add(settings);
                HBSettingsManager.Instance.Add(settings);
                HBSettingsManager.Serialize();

            }
            // Raised after the lock is released, so handlers run without holding it.
            CollectionModifiedEvent?.Invoke(settings, ActionArg.Add);
        }

        public void UpdateItem(HBSettings Settingfields, HBSettings hBSettings)
        {
            _logger.Info("{Class} : {Method}, Updating new {HBBtnType} hot button = {FaceText}.", nameof(HBManager), nameof(HBManager), Settingfields.HBBtnType, Settingfields.FaceText);
            // Looks up the entry under its current name, before that name is overwritten below; if
            // no entry has that name, nothing is copied, saved or raised.
            if (MainHotButtonsList.Contains(hBSettings.HBName))
            {
                // Fields are copied onto the existing object instead of replacing it, so
                // collections holding this same object already show the change when Serialize
                // writes the list.
                hBSettings.HBAttributes = Settingfields.HBAttributes;
                hBSettings.QuickFire = Settingfields.QuickFire;
                hBSettings.HBPricetype  = Settingfields.HBPricetype;
                hBSettings.PxFaceValue  = Settingfields.PxFaceValue;
                hBSettings.QtyFaceValue  = Settingfields.QtyFaceValue;
                hBSettings.FaceText  = Settingfields.FaceText;
                hBSettings.HBName  = Settingfields.HBName;
                hBSettings.NewOrdbtnBackColor  = Settingfields.NewOrdbtnBackColor;
                hBSettings.ModifybtnBackColor = Settingfields.ModifybtnBackColor;
                hBSettings.ModifybtnForeColor  = Settingfields.ModifybtnForeColor;
                hBSettings.NewOrdbtnForeColor  = Settingfields.NewOrdbtnForeColor;
                hBSettings.HBShortCut1 = Settingfields.HBShortCut1;
                hBSettings.HBShortCut2  = Settingfields.HBShortCut2;
                hBSettings.HBAttributes.CommType = "0";
                HBSettingsManager.Serialize();
                CollectionModifiedEvent?.Invoke(Settingfields, ActionArg.Modify);
            }


        }


        public void RemoveItem(HBSettings hBSettings)
        {
            _logger.Info("{Class} : {Method}, Removing {HBBtnType} hot button = {FaceText}.", nameof(HBManager), nameof(HBManager), hBSettings.HBBtnType, hBSettings.FaceText);
            if (MainHotButtonsList.Contains(hBSettings.HBName))
            {
                // The stored entry is fetched by name and that object is removed from both
                // collections, so the caller's instance only supplies the name; the event still
                // receives the caller's instance.
                var req = (HBSettings)MainHotButtonsList[hBSettings.HBName];
                MainHotButtonsList.Remove(req);
                HBSettingsManager.Instance.Remove(req);
                HBSettingsManager.Serialize();
                CollectionModifiedEvent?.Invoke(hBSettings, ActionArg.Remove);
            }
        }


    }
}
