/*
 * Holds the editable settings of one order button as a DevExpress BindableBase. Every property is
 * stored through GetValue and SetValue under its own name, so an assignment that changes a value
 * raises PropertyChanged for that name. The constructor seeds the face text, name, quick-fire
 * flag, alignment, both button types, four colours and two empty shortcuts. The Display attributes
 * give the labels a property is shown under, and the new-order and modify colour properties share
 * the labels "Button Bg" and "Button Text".
 */
using System.Windows.Input;
using Client.UI.Data;
using DevExpress.Mvvm;
using System.ComponentModel.DataAnnotations;

namespace Client.UI.Settings
{
    public class HBSettings : BindableBase
    {
        #region Properties
        /// <summary>
        /// Every default is assigned through a property setter, so it lands in the BindableBase
        /// store. QtyFaceValue, PxFaceValue and HBPricetype are not set here, so they read back as
        /// the default of their type (0, 0.0 and null) until assigned.
        /// </summary>
        public HBSettings()
        {
            // A new BindableOEMessage is created per instance, so buttons built by this
            // constructor do not share one attributes object.
            HBAttributes = new BindableOEMessage();

            FaceText = "";
            HBName = "";
            QuickFire = false;
            HBAlignment = L2HBAlignment.None;

            HBBtnType = "New Order";
            MBtnType = "None";
            // Colours are kept as #AARRGGBB strings, the form WPF colour conversion reads, where a
            // leading FF means full opacity. The new-order and modify buttons each have their own
            // back and fore colour.
            NewOrdbtnBackColor = "#FF1E90FF";
            ModifybtnBackColor = "#FFFFFFE0";
            NewOrdbtnForeColor = "#FF000000";
            ModifybtnForeColor = "#FF000000";
            // Key.None with ModifierKeys.None leaves both shortcuts unassigned. Each shortcut gets
            // its own MyKeyGestures instance, so editing one does not change the other.
            HBShortCut1 = new MyKeyGestures { key = Key.None, modifiers = ModifierKeys.None };
            HBShortCut2 = new MyKeyGestures { key = Key.None, modifiers = ModifierKeys.None };
        }

        /// <summary>
        /// The attributes of the order
        /// </summary>
        public BindableOEMessage HBAttributes
        {
            get => GetValue<BindableOEMessage>(nameof(HBAttributes));
            set => SetValue(value, nameof(HBAttributes));
        }

        /// <summary>
        /// The type of the new order button
        /// </summary>
        [Display(Name = "Button Type")]
        public string HBBtnType
        {
            get => GetValue<string>(nameof(HBBtnType));
            set => SetValue(value, nameof(HBBtnType));
        }

        /// <summary>
        /// Quantity for the order
        /// </summary>
        [Display(Name = "Quantity")]
        public long QtyFaceValue
        {
            get => GetValue<long>(nameof(QtyFaceValue));
            set => SetValue(value, nameof(QtyFaceValue));
        }

        /// <summary>
        /// The current price
        /// </summary>
        [Display(Name = "Price")]
        public double PxFaceValue
        {
            get => GetValue<double>(nameof(PxFaceValue)); 
            set => SetValue(value, nameof(PxFaceValue));
        }

        /// <summary>
        /// The type of the modify button
        /// </summary>
        [Display(Name = "Modify Type")]
        public string MBtnType
        {
            get => GetValue<string>(nameof(MBtnType));
            set => SetValue(value, nameof(MBtnType));
        }



        public string HBName
        {
            get => GetValue<string>(nameof(HBName));
            set => SetValue(value, nameof(HBName));
        }

        /// <summary>
        /// The text shown on the button face
        /// </summary>
        [Display(Name = "Face Text")]
        public string FaceText
        {
            get => GetValue<string>(nameof(FaceText));
            set => SetValue(value, nameof(FaceText));
        }

        /// <summary>
        /// Holds the price type as text, alongside the numeric PxFaceValue. The constructor gives
        /// it no default, so it reads null until set.
        /// </summary>
        [Display(Name = "Price")]
        public string HBPricetype
        {
            get => GetValue<string>(nameof(HBPricetype));
            set => SetValue(value, nameof(HBPricetype));
        }

        /// <summary>
        /// Whether to use Quick Fire or not
        /// </summary>
        [Display(Name = "Quick Fire")]
        public bool QuickFire
        {
            get => GetValue<bool>(nameof(QuickFire));
            set => SetValue(value, nameof(QuickFire));
        }

        public L2HBAlignment HBAlignment
        {
            get => GetValue<L2HBAlignment>(nameof(HBAlignment));
            set  => SetValue(value, nameof(HBAlignment));
        }

        public MyKeyGestures HBShortCut1
        {
            get => GetValue<MyKeyGestures>(nameof(HBShortCut1));
            set => SetValue(value, nameof(HBShortCut1));
        }

        public MyKeyGestures HBShortCut2
        {
            get => GetValue<MyKeyGestures>(nameof(HBShortCut2));
            set => SetValue(value, nameof(HBShortCut2));
        }

        /// <summary>
        /// The colour properties come in two pairs by button: the NewOrdbtn ones style the
        /// new-order face and the Modifybtn ones the modify face.
        /// </summary>
        [Display(Name = "Button Bg")]

        public string NewOrdbtnBackColor
        {
            get => GetValue<string>(nameof(NewOrdbtnBackColor));
            set => SetValue(value, nameof(NewOrdbtnBackColor));
        }
        [Display(Name = "Button Bg")]

        public string ModifybtnBackColor
        {
            get => GetValue<string>(nameof(ModifybtnBackColor));
            set => SetValue(value, nameof(ModifybtnBackColor));
        }
        [Display(Name = "Button Text")]
        public string ModifybtnForeColor
        {
            get => GetValue<string>(nameof(ModifybtnForeColor));
            set => SetValue(value, nameof(ModifybtnForeColor));
        }
        [Display(Name = "Button Text")]
        public string NewOrdbtnForeColor
        {
            get => GetValue<string>(nameof(NewOrdbtnForeColor));
            set => SetValue(value, nameof(NewOrdbtnForeColor));

        }

        #endregion Properties
    }
}
