/*
 * Backs a DevExpress POCO editor for one hot button's settings, kept in Settingfields. When the
 * parent view model is set, order attributes and saved button settings are copied into
 * Settingfields. The quantity then sets the destination type, routes and order type, and the order
 * type decides which price fields are enabled. DevExpress POCO conventions run each On...Changed
 * method after its virtual property changes, and that chain drives most of the recalculation. Key
 * handlers check each pressed gesture against ticket shortcuts, reserved combinations, saved hot
 * buttons and the other shortcut slot before storing it. The save, remove and edit parameters wrap
 * Settingfields for the HBCommand supplied by the parent.
 */
namespace Client.UI.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows.Input;
using AutoMapper;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Editors;
using DynamicData;

[POCOViewModel]
public class HBSettingViewModel : ISupportParentViewModel
{
    #region Fields

    /// <summary>
    /// Letters refused when Control is the only modifier held, checked in GetKeyGesture.
    /// </summary>
    List<Key> excludedKeys;
    /// <summary>
    /// Keys accepted with no modifier, or with Shift as the only modifier.
    /// </summary>
    List<Key> functionKeys;    
    /// <summary>
    /// Backing field for ComboBoxEditSelectedValue.
    /// </summary>
    public object comboBoxEditSelectedValue;

    #endregion

    #region Constructor
    /// <summary>
    /// Protected because the DevExpress POCO proxy creates the instance. The key lists and
    /// Settingfields must exist before SetShortCut reads the shortcut gestures below.
    /// </summary>
    protected HBSettingViewModel()
    {
        LoadExcludedAndFunctionKeys();
        this.Settingfields = new HBSettings();
        // ts and generalSetting hold references taken from the Settings singleton and are
        // refreshed by NotifyPropertyChanged_PropertyChanged.
        ts = Managers.Settings.Instance.L2Settings.TicketSettings;
        generalSetting = Managers.Settings.Instance.GeneralSettings;
        this.IsModify = false;

        PriceType = new ObservableCollection<ExpandoObject>();
        // PriceType is filled with four fixed entries, in the order Ask, Bid, Last and Mid.
        GetPriceType();

        BtnShortCut1 = SetShortCut(Settingfields.HBShortCut1);
        BtnShortCut2 = SetShortCut(Settingfields.HBShortCut2);

        // Equity is the starting point; OnCompleteQtyChanged later switches the type to Fractional for
        // fractional quantities.
        DestinationType = DestinationType.Equity; // Default for HB

        // Only the button types the package permissions allow are listed, so the collection can
        // end up empty.
        ButtonTypes = new ObservableCollection<string>();

        if (PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow","IsOrderCreationAllowed"))
        {
            ButtonTypes.Add("New Order");
        }
        if (PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow","IsModifyCancelAllowed"))
        {
            ButtonTypes.Add("Modify");
        }
        // Subscribes so that any change to the ticket settings refreshes ts, which
        // IfShortCutAlreadyExistInSetting reads.
        INotifyPropertyChanged inotify = Managers.Settings.Instance.L2Settings.TicketSettings;
        if (inotify != null)
            inotify.PropertyChanged += NotifyPropertyChanged_PropertyChanged;
    }

    /// <summary>
    /// Re-reads both setting references from the singleton, whichever property changed.
    /// </summary>
    private void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        ts = Managers.Settings.Instance.L2Settings.TicketSettings;
        generalSetting = Managers.Settings.Instance.GeneralSettings;
    }
    #endregion

    #region Properties

    public virtual object ParentViewModel { get; set; }

    /// <summary>
    /// Holds the hot button being edited, and is the only argument of each command parameter below.
    /// </summary>
    public virtual HBSettings Settingfields { get; set; }

    /// <summary>
    /// Source of the ten ticket shortcuts that a new hot button shortcut may not reuse.
    /// </summary>
    public virtual Client.UI.Settings.TicketSettings ts { get; set; }

    public virtual GeneralSettings generalSetting { get; set; }

    /// <summary>
    /// Display text for the two shortcut slots, set from SetShortCut or GetKeyGesture.
    /// </summary>
    public virtual string BtnShortCut1 { get; set; }
    public virtual string BtnShortCut2 { get; set; }

    public virtual DestinationType DestinationType { get; set; }

    public ObservableCollection<string> ButtonTypes { get; set; }

    /// <summary>
    /// The setter passes each new selection to ModifyButtonTypeChange, which expects a
    /// ComboBoxEditItem.
    /// </summary>
    public virtual object ComboBoxEditSelectedValue
    {
        get
        {
            return comboBoxEditSelectedValue;
        }
        set
        {
            comboBoxEditSelectedValue = value;
            ModifyButtonTypeChange(comboBoxEditSelectedValue);
        }
    }

    /// <summary>
    /// Set by OnCompleteQtyChanged whenever the quantity is recalculated.
    /// </summary>
    public virtual bool IsQuantityValueFractional { get; set; }

    /// <summary>
    /// Supplied by an IHotButtonParams parent in OnParentViewModelChanged.
    /// </summary>
    public virtual ICommand HBCommand { get; set; }

    /// <summary>
    /// Each read builds a new CommandInfo holding the command name and Settingfields as its only
    /// argument.
    /// </summary>
    public virtual object SaveHBCommadParameter
    {
        get { 
            CommandInfo commandInfo = new CommandInfo();
            commandInfo.Command = "SaveHB";
            commandInfo.Args = new object[] { Settingfields };
            return commandInfo; 
        }
    }

    public virtual object RemoveHBCommadParameter
    {
        get {
            CommandInfo commandInfo = new CommandInfo();
            commandInfo.Command = "RemoveHB";
            commandInfo.Args = new object[] { Settingfields };
            return commandInfo; 
        }
    }


    public virtual object EditHBCommadParameter
    {
        get {
            CommandInfo commandInfo = new CommandInfo();
            commandInfo.Command = "EditHB";
            commandInfo.Args = new object[] { Settingfields };
            return commandInfo; 
        }
    }

    /// <summary>
    /// Filled by RoutesAgainstAccount for the current account and destination type.
    /// </summary>
    public virtual ObservableCollection<ExpandoObject> Routes { get; set; } = new();

    /// <summary>
    /// Filled by SidesAgainstAccount for the current account.
    /// </summary>
    public virtual ObservableCollection<ExpandoObject> AccountBasedSides { get; set; } = new();

    /// <summary>
    /// The getter returns null as written, but the POCO proxy supplies the service, searching
    /// parent view models first.
    /// </summary>
    [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
    protected virtual ICustomMessageBoxService MessageBoxService => null;

    public virtual bool IsModify { get; set; }
    public virtual bool IsFromLinkedL2 { get; set; }

    /// <summary>
    /// Starts enabled, and UpdateOrderType changes it from the order type.
    /// </summary>
    public virtual bool IsPxEnabled { get; set; } = true;

    public virtual bool IsStopPxEnabled { get; set; }

    public virtual ObservableCollection<ExpandoObject> PriceType { get; set; }

    #endregion

    #region Methods

    #region Public
    /// <summary>
    /// Runs when ParentViewModel changes, and does nothing for null. Either parent interface may
    /// apply, and both are checked independently. If the parent is not IOrderAwareViewModel,
    /// Settingfields.HBAttributes must already be set, because the calls at the end read it.
    /// </summary>
    protected virtual void OnParentViewModelChanged()
    {
        if (ParentViewModel == null)
            return;

        // Subscribing to the attributes means later CompleteQty edits rerun OnCompleteQtyChanged.
        if (ParentViewModel is IOrderAwareViewModel orderAwareViewModel)
        {
            Settingfields.HBAttributes = orderAwareViewModel.OrderInfo.ReturnHBAttributeCloneObject();
            Settingfields.HBAttributes.PropertyChanged += HBAttributes_PropertyChanged;
        }

        // Copies the parent's saved settings one field at a time. The shortcut display strings are
        // rebuilt after the gestures are copied, so they match.
        if (ParentViewModel is IHotButtonParams hotButtonParams)
        {
            Settingfields.HBAlignment = hotButtonParams.Alignment;
            HBCommand = hotButtonParams.BtnCommand;
            IsModify = hotButtonParams.IsModify;
            IsFromLinkedL2 = hotButtonParams.IsFromLinkedL2;

            Settingfields.HBName = hotButtonParams.BtnName;
            Settingfields.QuickFire = hotButtonParams.hBSettings.QuickFire;
            Settingfields.HBPricetype = hotButtonParams.hBSettings.HBPricetype;
            Settingfields.MBtnType = hotButtonParams.hBSettings.MBtnType;
            Settingfields.QtyFaceValue = hotButtonParams.hBSettings.QtyFaceValue;
            Settingfields.PxFaceValue = hotButtonParams.hBSettings.PxFaceValue;
            Settingfields.HBBtnType = hotButtonParams.hBSettings.HBBtnType;
            Settingfields.FaceText = hotButtonParams.hBSettings.FaceText;
            Settingfields.NewOrdbtnBackColor = hotButtonParams.hBSettings.NewOrdbtnBackColor;
            Settingfields.ModifybtnBackColor = hotButtonParams.hBSettings.ModifybtnBackColor;
            Settingfields.NewOrdbtnForeColor = hotButtonParams.hBSettings.NewOrdbtnForeColor;
            Settingfields.ModifybtnForeColor = hotButtonParams.hBSettings.ModifybtnForeColor;
            Settingfields.HBShortCut1 = hotButtonParams.hBSettings.HBShortCut1;
            Settingfields.HBShortCut2 = hotButtonParams.hBSettings.HBShortCut2;
            BtnShortCut1 = SetShortCut(Settingfields.HBShortCut1);
            BtnShortCut2 = SetShortCut(Settingfields.HBShortCut2);
            // In modify mode a saved button type that is not permitted is replaced by the first
            // permitted type.
            if (ButtonTypes.Count > 0 && IsModify && !ButtonTypes.Contains(Settingfields.HBBtnType))
            {
                Settingfields.HBBtnType = ButtonTypes.First();
            }
        }
        // The order matters. OnCompleteQtyChanged can set OrdType to "1" for a fractional
        // quantity, and UpdateOrderType then enables or disables the price fields from that value.
        OnCompleteQtyChanged();
        UpdateOrderType();
    }

    /// <summary>
    /// Closes the flyout only when the parent is an HBSettingWindowModel; for any other parent
    /// nothing happens.
    /// </summary>
    public virtual void CloseFlyout()
    {
        if (ParentViewModel is HBSettingWindowModel hbSettingWindowModel)
        {
            hbSettingWindowModel.FlyoutDataContext.IsOpen = false;
        }
    }

    /// <summary>
    /// Maps OrdType to enabled price fields. "3" gives stop price only and clears the price type.
    /// "4" enables both. "1" disables both and clears the price type. Any other value enables price
    /// only. Disabling a field zeroes its value through the handlers below.
    /// </summary>
    public void UpdateOrderType()
    {
        if (Settingfields.HBAttributes.OrdType == "3")
        {
            IsPxEnabled = false;
            IsStopPxEnabled = true;
            Settingfields.HBPricetype = string.Empty;
        }
        else if (Settingfields.HBAttributes.OrdType == "4")
        {
            IsPxEnabled = true;
            IsStopPxEnabled = true;
        }
        else if (Settingfields.HBAttributes.OrdType == "1")
        {
            IsPxEnabled = false;
            Settingfields.HBPricetype = string.Empty;
            IsStopPxEnabled = false;
        }
        else
        {
            IsPxEnabled = true;
            IsStopPxEnabled = false;
        }
    }

    /// <summary>
    /// POCO callback: when price entry is disabled, the stored Price is reset to 0.
    /// </summary>
    public void OnIsPxEnabledChanged()
    {
        if (!IsPxEnabled)
            Settingfields.HBAttributes.Price = 0m;
    }

    /// <summary>
    /// POCO callback: when stop price entry is disabled, the stored StopPx is reset to 0.
    /// </summary>
    public void OnIsStopPxEnabledChanged()
    {
        if (!IsStopPxEnabled)
            Settingfields.HBAttributes.StopPx = 0m;
    }

    /// <summary>
    /// Clears Side only when the account has its own side list and that list lacks the current
    /// side. Accounts with no entry in CmbAccountSides keep any side, and an empty side or account
    /// skips the check.
    /// </summary>
    public void CheckAllowedSideForAccount()
    {
        try
        {
            if (!string.IsNullOrEmpty(Settingfields.HBAttributes.Side)
                && !string.IsNullOrEmpty(Settingfields.HBAttributes.Account)
                && StaticData.Instance.CmbAccountSides.ContainsKey(Settingfields.HBAttributes.Account)
                && !StaticData.Instance.CmbAccountSides[Settingfields.HBAttributes.Account].Contains(Settingfields.HBAttributes.Side))
            {
                Settingfields.HBAttributes.Side = "";
            }
        }
        catch (Exception e)
        {
            throw e;
        }
    }

    /// <summary>
    /// "Qty" zeroes the price face value and "Price" zeroes the quantity face value, so only one
    /// applies. Any other content leaves both unchanged.
    /// </summary>
    public void ModifyButtonTypeChange(object selectedModifyType)
    {
        switch ((selectedModifyType as ComboBoxEditItem).Content as string)
        {
            case "Qty":
                Settingfields.PxFaceValue = 0;
                break;
            case "Price":
                Settingfields.QtyFaceValue = 0;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns empty text when neither a modifier nor a key is set. Otherwise the modifier name is
    /// always included, so a key with no modifier shows as "None + " followed by the converter's
    /// text.
    /// </summary>
    public string SetShortCut(MyKeyGestures gestures)
    {
        if (gestures.modifiers == ModifierKeys.None && gestures.key == Key.None)
            return "";

        return gestures.modifiers.ToString() + " + " + KeyGestureToKeyConverter.KeyGestureToKey(gestures.modifiers, gestures.key);
    }
    #endregion

    #region Private

    /// <summary>
    /// Only CompleteQty changes are handled; every other attribute change is ignored.
    /// </summary>
    private void HBAttributes_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BindableOEMessage.CompleteQty))
        {
            OnCompleteQtyChanged();
        }
    }

    /// <summary>
    /// Called once from the constructor; the lists are not changed afterwards.
    /// </summary>
    private void LoadExcludedAndFunctionKeys()
    {
        excludedKeys = new List<Key>();
        functionKeys = new List<Key>();

        excludedKeys.Add(Key.A);
        excludedKeys.Add(Key.C);
        excludedKeys.Add(Key.Z);
        excludedKeys.Add(Key.V);
        excludedKeys.Add(Key.X);

        functionKeys.Add(Key.F1);
        functionKeys.Add(Key.F2);
        functionKeys.Add(Key.F3);
        functionKeys.Add(Key.F4);
        functionKeys.Add(Key.F5);
        functionKeys.Add(Key.F6);
        functionKeys.Add(Key.F7);
        functionKeys.Add(Key.F8);
        functionKeys.Add(Key.F9);
        functionKeys.Add(Key.F10);
        functionKeys.Add(Key.F11);
        functionKeys.Add(Key.F12);
        functionKeys.Add(Key.LeftShift);
        functionKeys.Add(Key.RightShift);
    }

    /// <summary>
    /// An empty account clears both the side list and the chosen Side. Otherwise the account's own
    /// side list is used, with the general CmbSides list as the fallback.
    /// </summary>
    public void SidesAgainstAccount()
    {
        if (Settingfields.HBAttributes.Account == string.Empty)
        {
            AccountBasedSides.Clear();
            Settingfields.HBAttributes.Side = "";
            return;
        }

        AccountBasedSides.Clear();
        if (StaticData.Instance.CmbAccountSides.TryGetValue(Settingfields.HBAttributes.Account, out ObservableKeyedCollection<string, ExpandoObject>? accountBasedSides))
        {
            AccountBasedSides.AddRange(accountBasedSides);
        }
        else
        {
            AccountBasedSides.AddRange(StaticData.Instance.CmbSides);
        }
    }

    /// <summary>
    /// Tab and Backspace are returned before GetKeyGesture marks the event handled, so they keep
    /// their normal behaviour and leave the slot's text unchanged.
    /// </summary>
    public void KeyDown1(KeyEventArgs e)
    {
        if (e.Key == Key.Tab || e.Key == Key.Back)
            return;

        BtnShortCut1 = GetKeyGesture(e, true);
    }
    public void KeyDown2(KeyEventArgs e)
    {
        if (e.Key == Key.Tab || e.Key == Key.Back)
            return;
        BtnShortCut2 = GetKeyGesture(e, false);
    }

    /// <summary>
    /// Marks the key event handled so the keystroke is not typed into the editor. Each check below
    /// returns an empty string on rejection, which the KeyDown handler shows as the slot text.
    /// Settingfields keeps its previous gesture unless every check passes.
    /// </summary>
    public string GetKeyGesture(KeyEventArgs e, bool from1)
    {
        e.Handled = true;
        string getKey = string.Empty; 

        MyKeyGestures keyGestures = new MyKeyGestures();
        keyGestures.modifiers = e.KeyboardDevice.Modifiers;
        // When Alt is held, WPF reports Key.System, and the real key is in SystemKey.
        keyGestures.key = e.Key == Key.System ? e.SystemKey : e.Key;
        keyGestures.ShortCut = $"{keyGestures.modifiers} + {keyGestures.key}";

        #region Conditions

        #region If shortcut already exist in setting
        // Runs on the raw key, before a lone modifier key is turned into Key.None below.
        bool IfShortCutAlreadyExist = IfShortCutAlreadyExistInSetting(keyGestures);

        if(IfShortCutAlreadyExist)
        {
            MessageBoxService.ShowMessage("Shortcut already exist!", "Error", MessageButton.OK, MessageIcon.Error);
            return "";
        }
        #endregion

        #region A modifier key pressed alone is not taken as key
        if (keyGestures.key == Key.LeftShift || keyGestures.key == Key.RightShift || keyGestures.key == Key.LeftCtrl || keyGestures.key == Key.RightCtrl || keyGestures.key == Key.LeftAlt || keyGestures.key == Key.RightAlt)
        {
            keyGestures.key = Key.None;
        }
        #endregion

        // Provisional text for a modifier plus a key. The modifier-only and key-only cases are set
        // further down.
        if (keyGestures.modifiers != ModifierKeys.None && keyGestures.key != Key.None)
        {
            getKey = keyGestures.modifiers.ToString() + " + " + KeyGestureToKeyConverter.KeyGestureToKey(keyGestures.modifiers, keyGestures.key);
        }

        #region Ctrl + C / Ctrl + X / Ctrl + V
        // Only the exact Control flag is checked here, so Control+Shift+C is not caught by this
        // rule.
        if(keyGestures.modifiers == ModifierKeys.Control)
        {
            if (excludedKeys.Contains(keyGestures.key))
            {
                MessageBoxService.ShowMessage($"This {keyGestures.modifiers.ToString()} + {KeyGestureToKeyConverter.KeyGestureToKey(keyGestures.modifiers, keyGestures.key)} is a reserved pattern.", "Error", MessageButton.OK, MessageIcon.Error);
                return "";
            }
        }
        #endregion

        #region if modifier is shift and key is not function key
        // Shift pressed alone passes because its key is None by now. Shift+F5 passes, while
        // Shift+Q is rejected.
        if (keyGestures.modifiers == ModifierKeys.Shift && (!functionKeys.Contains(keyGestures.key) && keyGestures.key != Key.None))
        {
            MessageBoxService.ShowMessage($"The {keyGestures.modifiers.ToString()} can only be used with functional keys only. (i.e., F1,F2,F3)", "Error", MessageButton.OK, MessageIcon.Error);
            return "";
        }
        #endregion

        #region Only function key can be used in hotbutton shortcut
        if (keyGestures.modifiers == ModifierKeys.None && keyGestures.key != Key.None && !functionKeys.Contains(keyGestures.key))
        {
            MessageBoxService.ShowMessage("Shortcut should be set with Alt or Control modifier.", "Error", MessageButton.OK, MessageIcon.Error);
            return "";
        }
        #endregion

        #region shortcut combination cannot be same which is used in application
        // Any modifier combined with an arrow key is rejected.
        if (keyGestures.modifiers != ModifierKeys.None)
        {
            if(keyGestures.key == Key.Left || keyGestures.key == Key.Right || keyGestures.key == Key.Up || keyGestures.key == Key.Down)
            {
                MessageBoxService.ShowMessage($"This {keyGestures.modifiers.ToString()} + {KeyGestureToKeyConverter.KeyGestureToKey(keyGestures.modifiers, keyGestures.key)} is a reserved pattern.", "Error", MessageButton.OK, MessageIcon.Error);
                return "";
            }
        }
        #endregion

        #region Manipulate Modifiers + Key To get Display Text for Text block
        // Example: pressing Ctrl alone gives "Control", F5 alone gives the converter text for F5,
        // and Ctrl+F5 keeps the text built earlier.
        if (keyGestures.modifiers != ModifierKeys.None && keyGestures.key == Key.None)
        {
            getKey = keyGestures.modifiers.ToString();
        }
        else if (keyGestures.modifiers == ModifierKeys.None && keyGestures.key != Key.None)
        {
            getKey = KeyGestureToKeyConverter.KeyGestureToKey(keyGestures.modifiers, keyGestures.key);
        }
        #endregion

        // Always holds both parts, and is the form compared against the saved hot buttons.
        keyGestures.displayString = keyGestures.modifiers.ToString() + " + " + KeyGestureToKeyConverter.KeyGestureToKey(keyGestures.modifiers, keyGestures.key);

        // Matches any saved hot button whose first or second shortcut has the same display string.
        HBSettings hbSetting = HBSettingsManager.Instance.Find(x => x.HBShortCut1.displayString == keyGestures.displayString || x.HBShortCut2.displayString == keyGestures.displayString);
        if (hbSetting != null)
        {
            MessageBoxService.ShowMessage($"Shortcut already exist", keyGestures.displayString, MessageButton.OK, MessageIcon.Error);
            return "";
        }

        // The new text is compared with the other slot's display text, and the gesture is stored
        // in this slot only when they differ.
        if (from1)
        {
            if (BtnShortCut2 == getKey)
            {
                MessageBoxService.ShowMessage($"Shortcut already exist", keyGestures.displayString, MessageButton.OK, MessageIcon.Error);
                return "";
            }
            else
                Settingfields.HBShortCut1 = keyGestures;
        }
        else
        {
            if (BtnShortCut1 == getKey)
            {
                MessageBoxService.ShowMessage($"Shortcut already exist", keyGestures.displayString, MessageButton.OK, MessageIcon.Error);
                return "";
            }
            else
                Settingfields.HBShortCut2 = keyGestures;
        }

        #endregion

        return getKey;
    }

    /// <summary>
    /// Returns true when both the modifiers and the key match any of the ten ticket shortcuts,
    /// checked in order; the first match ends the search.
    /// </summary>
    public bool IfShortCutAlreadyExistInSetting(MyKeyGestures keyGestures)
    {
        if (keyGestures.modifiers == ts.BuyOrder.modifiers && keyGestures.key == ts.BuyOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.SellOrder.modifiers && keyGestures.key == ts.SellOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.ModifyOrder.modifiers && keyGestures.key == ts.ModifyOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.ClearTicket.modifiers && keyGestures.key == ts.ClearTicket.key)
            return true;
        else if (keyGestures.modifiers == ts.ShortSellOrder.modifiers && keyGestures.key == ts.ShortSellOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.CancelAllOrder.modifiers && keyGestures.key == ts.CancelAllOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.CancelBuyOrder.modifiers && keyGestures.key == ts.CancelBuyOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.CancelSellOrder.modifiers && keyGestures.key == ts.CancelSellOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.CancelShortOrder.modifiers && keyGestures.key == ts.CancelShortOrder.key)
            return true;
        else if (keyGestures.modifiers == ts.CancelLastOrder.modifiers && keyGestures.key == ts.CancelLastOrder.key)
            return true;
        return false;
    }

    /// <summary>
    /// Maps OEM and digit keys to their shifted symbols, for example D1 to "!" and OemMinus to "_".
    /// The five listed letters map to themselves, and any other key uses its enum name, so F5 gives
    /// "F5".
    /// </summary>
    public string KeyGestureToKey(Key keyCode)
    {
        string key = "";

        switch (keyCode)
        {
            case Key.OemOpenBrackets:
                key = "{";
                break;
            case Key.OemComma:
                key = "<";
                break;
            case Key.OemPeriod:
                key = ">";
                break;
            case Key.OemQuestion:
                key = "?";
                break;
            case Key.OemSemicolon:
                key = ":";
                break;
            case Key.OemQuotes:
                key = "\"\"";
                break;
            case Key.OemCloseBrackets:
                key = "}";
                break;
            case Key.OemPipe:
                key = "|";
                break;
            case Key.OemPlus:
                key = "+";
                break;
            case Key.OemMinus:
                key = "_";
                break;
            case Key.D0:
                key = ")";
                break;
            case Key.D9:
                key = "(";
                break;
            case Key.D8:
                key = "*";
                break;
            case Key.D7:
                key = "&";
                break;
            case Key.D6:
                key = "^";
                break;
            case Key.D5:
                key = "%";
                break;
            case Key.D4:
                key = "$";
                break;
            case Key.D3:
                key = "#";
                break;
            case Key.D2:
                key = "@";
                break;
            case Key.D1:
                key = "!";
                break;
            case Key.Oem3:
                key = "~";
                break;
            case Key.Divide:
                key = "/";
                break;
            case Key.Multiply:
                key = "*";
                break;
            case Key.Subtract:
                key = "-";
                break;
            case Key.Add:
                key = "+";
                break;
            case Key.C:
                key = "C";
                break;
            case Key.A:
                key = "A";
                break;
            case Key.X:
                key = "X";
                break;
            case Key.Z:
                key = "Z";
                break;
            case Key.V:
                key = "V";
                break;
            default:
                key = keyCode.ToString();
                break;
        }
        return key;
    }

    /// <summary>
    /// Each entry uses the same text as DisplayMember and ValueMember, for binding to a combo box.
    /// </summary>
    private void GetPriceType()
    {
        dynamic ask = new ExpandoObject();
        ask.DisplayMember = "Ask";
        ask.ValueMember = "Ask";
        PriceType.Add(ask);

        dynamic bid = new ExpandoObject();
        bid.DisplayMember = "Bid";
        bid.ValueMember = "Bid";
        PriceType.Add(bid);

        dynamic last = new ExpandoObject();
        last.DisplayMember = "Last";
        last.ValueMember = "Last";
        PriceType.Add(last);

        dynamic mid = new ExpandoObject();
        mid.DisplayMember = "Mid";
        mid.ValueMember = "Mid";
        PriceType.Add(mid);
    }

    /// <summary>
    /// Multiplying by 1,000,000 never changes the sign, so any positive fractional part counts.
    /// Example: 10.5 gives 0.5 × 1,000,000 = 500,000 &gt; 0, which is fractional, while 10 gives 0.
    /// A negative quantity such as -2.5 gives -0.5 and counts as whole.
    /// </summary>
    public void OnCompleteQtyChanged()
    {
        IsQuantityValueFractional = ((Settingfields.HBAttributes.CompleteQty - decimal.Truncate(Settingfields.HBAttributes.CompleteQty)) * 1000000) > 0;

        // Fractional quantities switch the destination type to Fractional. That change fires
        // OnDestinationTypeChanged, which reloads Routes for the account.
        UpdateRoutesForFractionalQuantity(IsQuantityValueFractional);

        if (IsQuantityValueFractional)
        {
            ChangeOrderTypeForFractionalQuantity();
        }
    }
    /// <summary>
    /// Uses order type "1" when CmbOrderTypes offers it and clears the order type otherwise.
    /// </summary>
    public void ChangeOrderTypeForFractionalQuantity()
    {
        Settingfields.HBAttributes.OrdType = StaticData.Instance.CmbOrderTypes.Contains("1") ? "1" : string.Empty;
    }

    /// <summary>
    /// A whole quantity sets the type back to Equity.
    /// </summary>
    public void UpdateRoutesForFractionalQuantity(bool isFractional)
    {
        DestinationType = isFractional ? DestinationType.Fractional : DestinationType.Equity;
    }

    /// <summary>
    /// POCO callback; routes depend on the destination type, so they are reloaded.
    /// </summary>
    public void OnDestinationTypeChanged()
    {
        RoutesAgainstAccount();
    }

    /// <summary>
    /// An empty account clears Routes and Destination. Otherwise Destination is read before Routes
    /// is cleared so it can be restored. The new routes come from the account, the destination type
    /// and the account's Booth value, or an empty booth when the account is not in CmbAccounts.
    /// </summary>
    public void RoutesAgainstAccount()
    {
        if (Settingfields.HBAttributes.Account == string.Empty)
        {
            Routes.Clear();
            Settingfields.HBAttributes.Destination = "";
            return;
        }
        var routeText = Settingfields.HBAttributes.Destination;
        var accData = StaticData.Instance.CmbAccounts.FirstOrDefault(p => p.GetValue<string>("ID") == Settingfields.HBAttributes.Account);

        Routes.Clear();
        Routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(Settingfields.HBAttributes.Account, DestinationType, accData != null ? accData.GetValue<string>("Booth") : ""));

        // Destination is set back only when the rebuilt list still has a route with that Value. If
        // it does not, this method leaves Destination unchanged.
        if (Routes.Count(x => x.GetValue<string>("Value") == routeText) > 0)
        {
            Settingfields.HBAttributes.Destination = routeText;
        }


    }

    #endregion


    #endregion

}
