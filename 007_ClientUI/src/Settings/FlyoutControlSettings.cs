/*
 * Holds where a DevExpress flyout is shown: the element it is placed against and its side relative
 * to that element. Both values live in a FlyoutControlSettingsData record created by NewItem.
 * SetDefaultValue and the CurrentSettingsData methods copy values from a record through the
 * setters and then announce each property.
 */
using Client.Global.Helper;
using DevExpress.Xpf.Editors.Flyout;
using Entity.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct FlyoutControlSettingsData
    {
        public FlyoutTarget FlyoutTargetElement;
        public FlyoutPlacement FlyoutPlacement;

        /// <summary>
        /// Internal, so only this assembly can create default records; the defaults place the
        /// flyout below the reference element.
        /// </summary>
        internal static FlyoutControlSettingsData NewItem()
        {
            return new FlyoutControlSettingsData
            {
                FlyoutTargetElement = FlyoutTarget.ReferenceElement,
                FlyoutPlacement = FlyoutPlacement.Bottom,

            };
        }
    }

    public class FlyoutControlSettings : EditableBindableBase<FlyoutControlSettingsData>
    {
        public FlyoutControlSettings()
        {
            // No child settings objects; only the record factory is passed.
            Init(null, FlyoutControlSettingsData.NewItem);
        }

        /// <summary>
        /// Restores both values by copying from a fresh default record.
        /// </summary>
        public void SetDefaultValue()
        {
            CurrentSettingsDataObject(FlyoutControlSettingsData.NewItem());
        }

        [Display(Name = "Flyout Reference", Description = "")]
        public FlyoutTarget FlyoutTargetElement
        {
            get { return currentData.FlyoutTargetElement; }
            set
            {
                UpdateValue(ref currentData.FlyoutTargetElement, value);
            }
        }

        [Display(Name = "Placement", Description = "Flyout position with respect to reference Element")]
        public FlyoutPlacement FlyoutPlacement
        {
            get { return currentData.FlyoutPlacement; }
            set
            {
                UpdateValue(ref currentData.FlyoutPlacement, value);
            }
        }
        public void CurrentSettingsDataObject(FlyoutControlSettingsData SettingData)
        {
            // The target is set before the placement; each assignment goes through UpdateValue and
            // is then announced explicitly so bindings refresh.
            FlyoutTargetElement = SettingData.FlyoutTargetElement;
            RaisePropertyChanged("FlyoutTargetElement");

            FlyoutPlacement = SettingData.FlyoutPlacement;
            RaisePropertyChanged("FlyoutPlacement");
        }

        public void CurrentSettingsDataProperty(FlyoutControlSettingsData SettingData, string PropertyName)
        {
            // Unknown property names are ignored.
            switch (PropertyName)
            {
                case "FlyoutTargetElement":
                    FlyoutTargetElement = SettingData.FlyoutTargetElement;
                    RaisePropertyChanged("FlyoutTargetElement");
                    break;
                case "FlyoutPlacement":
                    FlyoutPlacement = SettingData.FlyoutPlacement;
                    RaisePropertyChanged("FlyoutPlacement");
                    break;
            }
        }
    }
}
