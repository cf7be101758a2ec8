/*
 * Keeps eight colour settings, seven tiers plus an order colour, as editable bindable values.
 * TierColorData holds them as ARGB hex strings, with a NewItem factory for the defaults. TierColor
 * exposes each field as a property that writes straight into the base's currentData.
 * CurrentSettingsDataObject copies a whole record and CurrentSettingsDataProperty copies one field
 * by name, both raising a change notice per property; SetDefaultValue feeds NewItem through the
 * first.
 */
using Client.Global.Helper;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using Entity.Attributes;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct TierColorData
    {

        /// <summary>
        /// Plain strings with no validation here, so a value that is not a colour string is stored
        /// as given.
        /// </summary>
        public string Tier1Str, Tier2Str, Tier3Str, Tier4Str, 
                      Tier5Str, Tier6Str, Tier7Str, Order;
        /// <summary>
        /// Being a struct, each call hands back an independent copy of the defaults.
        /// </summary>
        public static TierColorData NewItem()
        {
            return new TierColorData
            {
                Tier1Str = "#FFBFBF00",
                Tier2Str = "#FF33A633",
                Tier3Str = "#FF2CA3A3",
                Tier4Str = "#FFC25B5B",
                Tier5Str = "#FFBA6EBA",
                Tier6Str = "#FFA19D9D",
                Tier7Str = "#FFA1A160",
                Order = "#FF000000"
            };
        }

    }
    public class TierColor : EditableBindableBase<TierColorData>
    {
        /// <summary>
        /// Built once, when the type is first used, from TierColor's public properties, and never
        /// refreshed afterwards.
        /// </summary>
        public static PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(TierColor));
        public TierColor()
        {
            // Unlike TicketSettings, no child editable objects are registered; only NewItem is
            // supplied as the default-data factory.
            base.Init(null, TierColorData.NewItem);
        }

        public void SetDefaultValue()
        {
            // Resets all eight colours and raises a notice for each.
            CurrentSettingsDataObject(TierColorData.NewItem());
        }

        [Display(Name = "Tier1 Color")]
        public string Tier1Str
        {
            // Each colour property reads and writes the base's currentData record in place through
            // a ref.
            get { return currentData.Tier1Str; }
            set { UpdateValue(ref currentData.Tier1Str, value); }
        }

        [Display(Name = "Tier2 Color")]
        public string Tier2Str
        {
            get { return currentData.Tier2Str; }
            set { UpdateValue(ref currentData.Tier2Str, value); }
        }

        [Display(Name = "Tier3 Color")]
        public string Tier3Str
        {
            get { return currentData.Tier3Str; }
            set { UpdateValue(ref currentData.Tier3Str, value); }
        }

        [Display(Name = "Tier4 Color")]
        public string Tier4Str
        {
            get { return currentData.Tier4Str; }
            set { UpdateValue(ref currentData.Tier4Str, value); }
        }

        [Display(Name = "Tier5 Color")]
        public string Tier5Str
        {
            get { return currentData.Tier5Str; }
            set { UpdateValue(ref currentData.Tier5Str, value); }
        }

        [Display(Name = "Tier6 Color")]
        public string Tier6Str
        {
            get { return currentData.Tier6Str; }
            set { UpdateValue(ref currentData.Tier6Str, value); }
        }

        [Display(Name = "Tier7 Color")]
        public string Tier7Str
        {
            get { return currentData.Tier7Str; }
            set { UpdateValue(ref currentData.Tier7Str, value); }
        }

        [Display(Name = "Order Color")]
        public string Order
        {
            get { return currentData.Order; }
            set { UpdateValue(ref currentData.Order, value); }
        }

        /// <summary>
        /// The setters accept any string, so every field is copied without a check. The explicit
        /// notice follows each assignment whether or not UpdateValue already raised one.
        /// </summary>
        public void CurrentSettingsDataObject(TierColorData SettingData)
        {

            Tier1Str = SettingData.Tier1Str;
            RaisePropertyChanged("Tier1Str");

            Tier2Str = SettingData.Tier2Str;
            RaisePropertyChanged("Tier2Str");

            Tier3Str = SettingData.Tier3Str;
            RaisePropertyChanged("Tier3Str");

            Tier4Str = SettingData.Tier4Str;
            RaisePropertyChanged("Tier4Str");

            Tier5Str = SettingData.Tier5Str;
            RaisePropertyChanged("Tier5Str");

            Tier6Str = SettingData.Tier6Str;
            RaisePropertyChanged("Tier6Str");

            Tier7Str = SettingData.Tier7Str;
            RaisePropertyChanged("Tier7Str");

            Order = SettingData.Order;
            RaisePropertyChanged("Order");
        }

        /// <summary>
        /// Copies only the named field; names outside the eight cases reach the default case and
        /// change nothing.
        /// </summary>
        public void CurrentSettingsDataProperty(TierColorData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                case "Tier1Str":
                    Tier1Str = SettingData.Tier1Str;
                    RaisePropertyChanged("Tier1Str");
                    break;


                case "Tier2Str":
                    Tier2Str = SettingData.Tier2Str;
                    RaisePropertyChanged("Tier2Str");
                    break;

                case "Tier3Str":
                    Tier3Str = SettingData.Tier3Str;
                    RaisePropertyChanged("Tier3Str");
                    break;

                case "Tier4Str":
                    Tier4Str = SettingData.Tier4Str;
                    RaisePropertyChanged("Tier4Str");
                    break;

                case "Tier5Str":
                    Tier5Str = SettingData.Tier5Str;
                    RaisePropertyChanged("Tier5Str");
                    break;

                case "Tier6Str":
                    Tier6Str = SettingData.Tier6Str;
                    RaisePropertyChanged("Tier6Str");
                    break;

                case "Tier7Str":
                    Tier7Str = SettingData.Tier7Str;
                    RaisePropertyChanged("Tier7Str");
                    break;

                case "Order":
                    Order = SettingData.Order;
                    RaisePropertyChanged("Order");
                    break;

                default:
                    break;
            }
        }

    }
}
