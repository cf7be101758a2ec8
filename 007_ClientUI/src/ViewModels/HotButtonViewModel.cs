/*
 * Runs the hot-button strip of one Level II alignment. It builds New Order and Modify button
 * controls from the shared hot-button settings list, binds their keyboard shortcuts on the host
 * window, and turns presses into new or replacement orders. Every button, key binding and flyout
 * action goes through HBCommand, whose CommandInfo names the action and carries the HBSettings as
 * its first argument. Saves, edits and deletes from the UI go to HBManager first. Its
 * CollectionModifiedEvent then comes back on the dispatcher and updates the controls with FromFile
 * set to true. Order context is copied from the parent view model's OrderInfo, QuoteInfo and
 * ChildOrderInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Client.Global.CustomCollections;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.UC;
using NLog;
using Client.LibBO.Transactional;
using System.Windows.Controls;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress builds a runtime subclass of a POCO view model. It overrides the virtual
    /// properties to raise change notifications and call the matching On...Changed methods, such as
    /// OnParameterChanged and OnParentViewModelChanged. It also supplies the ServiceProperty
    /// members.
    /// </summary>
    [POCOViewModel]
    public class HotButtonViewModel : ISupportParentViewModel, IOrderAwareViewModel, ISupportParameter
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public HotButtonViewModel()
        {
            // Captures the dispatcher of the thread that runs the constructor, so this must run on
            // the UI thread. Manager events are marshalled back through it before they touch
            // HBList or the window's bindings.
            GUIThread = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // Keys each control by its Tag. AddButtons sets Tag to the setting's HBName, so
            // HBList[name] finds the control for a setting.
            HBList = new ObservableKeyedCollection<string, System.Windows.Controls.UserControl>(x => x.Tag.ToString());

            FlyoutDataContext = new FlyoutViewModel(null);
            
            // A shared reference to the manager's main list, which holds the buttons of every
            // alignment. Each use below filters it by HBAlignment where needed.
            HBBttonsList = HBManager.Instance.MainHotButtonsList;
            L2Settings = Client.UI.Managers.Settings.Instance.L2Settings;
            ts = L2Settings.TicketSettings;
            InputBindings = new InputBindingCollection();

            // Permissions are read once here. AddButtons and SetShortCuts use these cached values,
            // so a change made after construction is not seen.
            isOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsOrderCreationAllowed");
            isModifyCancelAllowed = PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsModifyCancelAllowed");

            HBCommand = new DelegateCommand<object>(HBCommandExecute, HBCommandCanExecute);
            // Each add, modify or remove in the manager's list calls back here. This is the second
            // half of every save, edit and delete started from this view model.
            Client.UI.Managers.HBManager.Instance.CollectionModifiedEvent += Instance_CollectionModifiedEvent;

            // The initial Parameter is a query request, not an L2HBAlignment. The
            // alignment-dependent paths act only once Parameter has been replaced with Left or
            // Right.
            Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.EquityPositions, false, "", "", "");
        }

        

        /// <summary>
        /// Acts only on settings whose alignment equals this strip's Parameter, so left and right
        /// strips each keep only their own buttons. Each call passes true so the controls are built
        /// or updated, not saved again.
        /// </summary>
        private void Instance_CollectionModifiedEvent(HBSettings hBSettings, ActionArg arg)
        {
            if (GUIThread != null)
            {
                // BeginInvoke queues the work on the UI thread and returns at once, so the control
                // changes happen after the event handler has finished.
                GUIThread.BeginInvoke(new Action(() =>
                {
                    if (arg == ActionArg.Add && hBSettings.HBAlignment == (L2HBAlignment)Parameter)
                    {
                        AddButtons(hBSettings, hBSettings.HBAlignment, true);
                    }
                    else if (arg == ActionArg.Modify && hBSettings.HBAlignment == (L2HBAlignment)Parameter)
                    {
                        EditHB(hBSettings, true);
                    }
                    else if (arg == ActionArg.Remove && hBSettings.HBAlignment == (L2HBAlignment)Parameter)
                    {
                        RemoveHB(hBSettings, true);
                    }
                }));
            }
        }

        /// <summary>
        /// Adds key bindings for hot-button settings. With alignmentSpecific true, only this
        /// strip's alignment is bound, and nothing is bound while Parameter is not an
        /// L2HBAlignment. With false, every setting of every alignment is bound, which SetShortCuts
        /// needs after it has cleared all hot-button bindings from the shared window.
        /// </summary>
        private void InitializeBindings(bool alignmentSpecific = true)
        {
            _logger.Info("{Class} : {Method}, Loading Hot buttons.", nameof(HotButtonViewModel), nameof(InitializeBindings));
            foreach (var item in HBBttonsList)
            {
                if (alignmentSpecific)
                {
                    if (!(Parameter is L2HBAlignment))
                        continue;

                    var B = (L2HBAlignment)Parameter;

                    if (item.HBAlignment != B)
                        continue;
                }
                SetShortCuts(item, false);
            }
        }
        /// <summary>
        /// With IsRemove false, adds the bindings for HB alone. With IsRemove true, HB is ignored
        /// and all hot-button bindings on the window are rebuilt. Nothing happens until OnLoad has
        /// stored the window.
        /// </summary>
        private void SetShortCuts(HBSettings HB, bool IsRemove)
        {
            if (_levelIIWindow == null)
                return;

            if (IsRemove)
            {
                // The bindings are copied into a List so RemoveAll can filter them. The window's
                // collection is then refilled from the survivors.
                List<KeyBinding> keyBindings = new List<KeyBinding>();

                foreach (KeyBinding keyBinding in _levelIIWindow.InputBindings)
                {
                    keyBindings.Add(keyBinding);
                }

                // Remove-then-rebuild: every hot-button binding carrying a "NewOrdBumpButton",
                // "Up" or "Down" CommandParameter is dropped from the window, and the list is
                // rebuilt from HBBttonsList across all alignments.
                keyBindings.RemoveAll(x => { var info = x.CommandParameter as CommandInfo; return info != null && (info.Command.Equals("NewOrdBumpButton") || info.Command.Equals("Up") || info.Command.Equals("Down")); });
                
                // Clearing and re-adding keeps every binding that is not a hot-button binding,
                // such as the window's own shortcuts, in its place.
                _levelIIWindow.InputBindings.Clear();
                _levelIIWindow.InputBindings.AddRange(keyBindings);

                // Passing false rebinds the buttons of both alignments, because the clear above
                // also removed the other strip's bindings.
                InitializeBindings(false);
            }
            else
            {
                // A New Order setting gets one binding, on HBShortCut1. A Modify setting gets two:
                // HBShortCut1 for Up and HBShortCut2 for Down. Any other type gets none.
                if (HB.HBBtnType == "New Order")
                {
                    if (isOrderCreationAllowed)
                    {
                        var Bind = new KeyBinding
                        {
                            Command = HBCommand,
                            Key = HB.HBShortCut1.key,
                            Modifiers = HB.HBShortCut1.modifiers,
                            CommandParameter = new CommandInfo { Command = "NewOrdBumpButton", Args = new object[] { HB } }
                        };
                        // Pressing the key runs HBCommand with this CommandInfo, just as clicking
                        // the button does.
                        _levelIIWindow.InputBindings.Add(Bind);
                    }
                }
                else if (HB.HBBtnType == "Modify")
                {
                    if (isModifyCancelAllowed)
                    {
                        var Bind = new KeyBinding
                        {
                            Command = HBCommand,
                            Key = HB.HBShortCut1.key,
                            Modifiers = HB.HBShortCut1.modifiers,
                            CommandParameter = new CommandInfo { Command = "Up", Args = new object[] { HB } }
                        };
                        _levelIIWindow.InputBindings.Add(Bind);

                        // The second shortcut of a Modify button drives the decrease (Down) path
                        // of ModifyOrder.
                        Bind = new KeyBinding
                        {
                            Command = HBCommand,
                            Key = HB.HBShortCut2.key,
                            Modifiers = HB.HBShortCut2.modifiers,
                            CommandParameter = new CommandInfo { Command = "Down", Args = new object[] { HB } }
                        };
                        _levelIIWindow.InputBindings.Add(Bind);
                    }
                }
            }
        }
        /// <summary>
        /// Stores the host window only when it is a ThemedWindow. Otherwise the field is null and
        /// every SetShortCuts call does nothing. Buttons added before load get their bindings here.
        /// </summary>
        public void OnLoad(object obj)
        {
            _levelIIWindow = obj as ThemedWindow;

            InitializeBindings();
        }
        /// <summary>
        /// Holds the controls shown in this strip, keyed by HBName through each control's Tag.
        /// </summary>
        public virtual ObservableKeyedCollection<string, System.Windows.Controls.UserControl> HBList { get; set; }
        /// <summary>
        /// Called by the generated POCO subclass when Parameter changes. When it becomes Left or
        /// Right, a control is built for each setting of that alignment. HBList is not cleared
        /// first. Shortcuts added by AddButtons before OnLoad are skipped and are later bound by
        /// OnLoad.
        /// </summary>
        protected virtual void OnParameterChanged()
        {
            if (Parameter == null)
                return;

            if (Parameter is L2HBAlignment)
            {
                var Align = (L2HBAlignment)Parameter;
                // Alignment values other than Left and Right add no buttons.
                if (Align == L2HBAlignment.Left)
                {
                    foreach (var item in HBBttonsList)
                    {
                        if (item.HBAlignment == L2HBAlignment.Left)
                        {
                            AddButtons(item, L2HBAlignment.Left, true);
                        }
                    }
                }
                else if (Align == L2HBAlignment.Right)
                {
                    foreach (var item in HBBttonsList)
                    {
                        if (item.HBAlignment == L2HBAlignment.Right)
                        {
                            AddButtons(item, L2HBAlignment.Right, true);
                        }
                    }
                }
            }
        }

        public virtual object ParentViewModel { get; set; }
        /// <summary>
        /// Copies the three context values once, then follows later changes through the parent's
        /// PropertyChanged. A parent that does not implement INotifyPropertyChanged is read only
        /// this once.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel == null)
                return;

            UpdateOrderInfo();
            UpdateQuoteInfo();
            UpdateChildOrderInfo();
            INotifyPropertyChanged notifyPropertyChanged = ParentViewModel as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
                notifyPropertyChanged.PropertyChanged += ParentViewModelPropertyChanged_PropertyChanged;
        }
        /// <summary>
        /// Each Update method copies only when the parent implements the matching interface.
        /// Otherwise the current value is kept.
        /// </summary>
        private void UpdateChildOrderInfo()
        {
            var d = ParentViewModel as IChildOrderAwareViewModel;
            if (d != null)
            {
                ChildOrderInfo = d.ChildOrderInfo;
            }
        }
        private void UpdateQuoteInfo()
        {
            var d = ParentViewModel as IQuoteAwareViewModel;
            if (d != null)
            {
                QuoteInfo = d.QuoteInfo;
            }
        }
        private void UpdateOrderInfo()
        {
            var d = ParentViewModel as IOrderAwareViewModel;
            if (d != null)
            {
                OrderInfo = d.OrderInfo;
            }
        }
        /// <summary>
        /// Only these three property names refresh anything. Every other parent change is ignored.
        /// </summary>
        private void ParentViewModelPropertyChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "OrderInfo":
                    UpdateOrderInfo();
                    break;
                case "QuoteInfo":
                    UpdateQuoteInfo();
                    break;
                case "ChildOrderInfo":
                    UpdateChildOrderInfo();
                    break;
            }
        }
        /// <summary>
        /// The sender's string form is used as the HBList key, so it must equal the button's
        /// HBName. The settings are taken back from the button's own command parameter: Args[0] is
        /// the object given to AddButtons or EditHB.
        /// </summary>
        private void Btn_NewPreviewMouseRightClick(object sender, EventArgs e)
        {
            string s = sender.ToString();
            _logger.Info("{Class} : {Method}, Right clicked on new order Hotbutton {HotBtnName}", nameof(HotButtonViewModel), nameof(Btn_NewPreviewMouseRightClick), s);
            HBSettings hBSettings = new HBSettings();
            hBSettings = (((Client.UC.NewOrdBumpButton)HBList[s]).HBCommandParameter as CommandInfo).Args[0] as HBSettings;
            FlyOutEditHBSetting(hBSettings, s);
        }
        /// <summary>
        /// Modify buttons carry the same settings in both Up and Down parameters, so the Up
        /// parameter is enough to find them.
        /// </summary>
        private void Btn_ModifyPreviewMouseRightClick(object sender, EventArgs e)
        {
            string s = sender.ToString();
            _logger.Info("{Class} : {Method}, Right clicked on modify Hotbutton {HotBtnName}", nameof(HotButtonViewModel), nameof(Btn_ModifyPreviewMouseRightClick), s);
            HBSettings hBSettings = new HBSettings();
            hBSettings = (((Client.UC.ModifyBumpButton)HBList[s]).ModifyUpCommandParameter as CommandInfo).Args[0] as HBSettings;
            FlyOutEditHBSetting(hBSettings, s);
        }
        /// <summary>
        /// Opens the settings flyout for a new button through ActionManager's PopulateHBSettings
        /// action. It passes blank attributes, a fresh HBSettings, an empty name and the clicked
        /// element. Where the edit path passes false, this passes true. Parameter must be an
        /// L2HBAlignment, or the cast throws.
        /// </summary>
        public void FlyOutHBSetting(RoutedEventArgs e)
        {
            HBSettings settings = new HBSettings();
            CommandInfo commandInfo = new CommandInfo();
            BindableOEMessage attribues = new BindableOEMessage
            {
                Side = "",
                OrdType = ""
            };
            commandInfo.Command = "PopulateHBSettings";
            commandInfo.Args = new object[] { attribues, FlyoutDataContext, e.OriginalSource, (L2HBAlignment)Parameter, HBCommand, true, "", settings, false };
            ActionManager.Instance.PerformAction(commandInfo);
        }
        /// <summary>
        /// Reuses the PopulateHBSettings action for an existing button. It passes the button's
        /// current attributes and settings, the button control as the anchor element, its name, and
        /// whether a child order is linked, which ValidateSettings also checks.
        /// </summary>
        public void FlyOutEditHBSetting(HBSettings hBSettings, string Name)
        {
            CommandInfo commandInfo = new CommandInfo();
            BindableOEMessage attribues = hBSettings.HBAttributes;
            commandInfo.Command = "PopulateHBSettings";
            commandInfo.Args = new object[] { attribues, FlyoutDataContext, HBList[Name], (L2HBAlignment)Parameter, HBCommand, false, Name, hBSettings, ChildOrderInfo != null ? true : false };
            Managers.ActionManager.Instance.PerformAction(commandInfo);
        }
        /// <summary>
        /// FromFile false is a save from the flyout: validate, name the setting, and hand it to
        /// HBManager, whose event calls back with FromFile true. FromFile true builds the control
        /// for this strip, closes the flyout and binds the shortcuts.
        /// </summary>
        public void AddButtons(HBSettings settings, L2HBAlignment alignment, bool FromFile)
        {
            try
            {
                if (!FromFile)
                {
                    // A setting that already has a name was saved earlier, so it returns without a
                    // message.
                    if (!string.IsNullOrEmpty(settings.HBName))
                        return;

                    string Msg = string.Empty;
                    if (!ValidateSettings(settings, ref Msg))
                    {
                        this.MessageBoxService.ShowMessage(Msg, "Error", MessageButton.OK, MessageIcon.Error);
                        return;
                    }

                    // A "N" format GUID is 32 hex digits without hyphens. This becomes the HBList
                    // key, the control Tag and the identity used by the duplicate checks.
                    settings.HBName = Guid.NewGuid().ToString("N");
                    Client.UI.Managers.HBManager.Instance.AddItem(settings);
                    this.MessageBoxService.ShowMessage("Bump Button Created", "Information", MessageButton.OK, MessageIcon.Information);
                }
                else
                {
                    // Modify buttons are not built while the parent Level II view model is not in
                    // modify mode, and the flyout is closed.
                    var viewModel = ParentViewModel as LevelIIViewModel;
                    if (viewModel != null && !viewModel.IsModify && settings.HBBtnType == "Modify")
                    {
                        FlyoutDataContext.IsOpen = false;
                        return;
                    }

                    // Buttons the user lacks permission for are skipped silently. No control and
                    // no shortcut is made.
                    if (!isOrderCreationAllowed && settings.HBBtnType == "New Order")
                        return;

                    if (!isModifyCancelAllowed && settings.HBBtnType == "Modify")
                        return;

                    // Any type other than "New Order" falls through to building a
                    // ModifyBumpButton.
                    if (settings.HBBtnType == "New Order")
                    {
                        var Newcommand = new NewOrdBumpButton()
                        {
                            BtnTag = settings.HBName,
                            FaceText = settings.FaceText,
                            BtnToolTip = settings.FaceText,
                            Tag = settings.HBName,
                            Margin = new Thickness(0, 0, 0, 2),
                            HBCommand = HBCommand,
                            BtnBackGround = ConvertFromString(settings.NewOrdbtnBackColor),
                            BtnForeGround = ConvertFromString(settings.NewOrdbtnForeColor),
                            HBCommandParameter = new CommandInfo { Command = "NewOrdBumpButton", Args = new object[] { settings } }
                        };
                        // A QuickFire button shows a 9 by 9 glyph docked on the side that matches
                        // the strip's alignment.
                        if (settings.QuickFire == true)
                        {
                            Newcommand.HBGlyph = alignment == L2HBAlignment.Left ? new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/QuickLeft.png")) : new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/QuickRight.png"));
                            Newcommand.HBGlyphToContentOffset = 1D;
                            Newcommand.HBGlyphHeight = 9;
                            Newcommand.HBGlyphWidth = 9;
                            Newcommand.HBGlyphAlignment = alignment == L2HBAlignment.Left ? Dock.Left : Dock.Right;
                        }
                        // A right click opens the edit flyout for this button through
                        // Btn_NewPreviewMouseRightClick.
                        Newcommand.NewPreviewMouseRightClick += Btn_NewPreviewMouseRightClick;
                        HBList.Add(Newcommand);
                    }
                    else
                    {
                        // The face shows at most 9 characters, while the tooltip keeps the full
                        // formatted value. For example, an 11-character formatted price
                        // "12345.67890" shows as "12345.678". Quantity buttons use QuantityFormat
                        // and LimeGreen/Salmon arrows; price buttons use PriceDecimalPlaces and
                        // Turquoise/Yellow arrows.
                        ModifyBumpButton command = new ModifyBumpButton()
                        {
                            BtnTag = settings.HBName,
                            ButtonType = settings.MBtnType,
                            FaceText = settings.MBtnType == "Qty" ? settings.QtyFaceValue.ToString(ts.QuantityFormat).Length > 9 ? settings.QtyFaceValue.ToString(ts.QuantityFormat).Substring(0, 9) : settings.QtyFaceValue.ToString(ts.QuantityFormat) : settings.PxFaceValue.ToString(ts.PriceDecimalPlaces).Length > 9 ? settings.PxFaceValue.ToString(ts.PriceDecimalPlaces).Substring(0, 9) : settings.PxFaceValue.ToString(ts.PriceDecimalPlaces),
                            ToolTip = settings.MBtnType == "Qty" ? settings.QtyFaceValue.ToString(ts.QuantityFormat) : settings.PxFaceValue.ToString(ts.PriceDecimalPlaces),
                            BtnArrowBackGroundUp = settings.MBtnType == "Qty" ? ConvertFromString("LimeGreen") : ConvertFromString("Turquoise"),
                            BtnArrowBackGroundDown = settings.MBtnType == "Qty" ? ConvertFromString("Salmon") : ConvertFromString("Yellow"),
                            Tag = settings.HBName,
                            BtnBackGround = ConvertFromString(settings.ModifybtnBackColor),
                            BtnForeGround = ConvertFromString(settings.ModifybtnForeColor),
                            Margin = new Thickness(0, 0, 0, 0),
                            ModifyCommand = HBCommand,
                            ModifyDownCommandParameter = new CommandInfo { Command = "Down", Args = new object[] { settings } },
                            ModifyUpCommandParameter = new CommandInfo { Command = "Up", Args = new object[] { settings } }
                        };
                        command.ModifyPreviewMouseRightClick += Btn_ModifyPreviewMouseRightClick;
                        HBList.Add(command);
                    }
                    // The shortcut is bound only if OnLoad has already stored the window.
                    FlyoutDataContext.IsOpen = false;
                    SetShortCuts(settings, false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a colour string BrushConverter cannot parse, are logged and
                // not rethrown, so the button is left out.
                _logger.Error( ex,ex.Message);
            }
        }
        /// <summary>
        /// FromFile false validates the edited settings. It saves them through HBManager.UpdateItem
        /// only when the name is in the main list, a stored copy is found, and IsChanged sees a
        /// difference. FromFile true updates the existing control in place and rebuilds all
        /// shortcuts.
        /// </summary>
        public void EditHB(HBSettings Settingfields, bool Fromfile)
        {
            try
            {
                if (!Fromfile)
                {
                    string Msg = string.Empty;
                    if (!ValidateSettings(Settingfields, ref Msg))
                    {
                        this.MessageBoxService.ShowMessage(Msg, "Error", MessageButton.OK, MessageIcon.Error);
                        return;
                    }

                    if (HBManager.Instance.MainHotButtonsList.Contains(Settingfields.HBName))
                    {
                        // The copy held by HBSettingsManager is the baseline the edited object is
                        // compared against.
                        var hBSettings = HBSettingsManager.Instance.Find(x => x.HBName == Settingfields.HBName);
                        if (hBSettings != null)
                        {
                            if (IsChanged(Settingfields, hBSettings))
                            {
                                HBManager.Instance.UpdateItem(Settingfields, hBSettings);
                                this.MessageBoxService.ShowMessage("Bump Button Updated", "Information", MessageButton.OK, MessageIcon.Information);
                            }
                            else
                            {
                                // An edit that changes none of the compared fields is reported as
                                // an error, and nothing is saved.
                                this.MessageBoxService.ShowMessage("Kindly Modify to Proceed", "Error", MessageButton.OK, MessageIcon.Error);
                            }
                        }
                    }
                }
                else
                {
                    if (Settingfields.HBBtnType == "New Order")
                    {
                        // The control is found by HBName, which must already be in HBList for this
                        // strip.
                        var command = HBList[Settingfields.HBName] as NewOrdBumpButton;
                        if (Settingfields.QuickFire == true)
                        {
                            command.HBGlyph = Settingfields.HBAlignment == L2HBAlignment.Left ? new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/QuickLeft.png")) : new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/QuickRight.png"));
                            command.HBGlyphToContentOffset = 1D;
                            command.HBGlyphHeight = 9;
                            command.HBGlyphWidth = 9;
                            command.HBGlyphAlignment = Settingfields.HBAlignment == L2HBAlignment.Left ? Dock.Left : Dock.Right;
                        }
                        else
                        {
                            // Removing the QuickFire glyph also centres the content, undoing the
                            // glyph layout set in AddButtons.
                            command.HBGlyph = null;
                            command.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                        }
                        command.FaceText = Settingfields.FaceText;
                        command.BtnToolTip = Settingfields.FaceText;
                        command.BtnBackGround = ConvertFromString(Settingfields.NewOrdbtnBackColor);
                        command.BtnForeGround = ConvertFromString(Settingfields.NewOrdbtnForeColor);
                        // The command parameter is replaced so later clicks and key presses carry
                        // the edited settings object.
                        command.HBCommandParameter = new CommandInfo { Command = "NewOrdBumpButton", Args = new object[] { Settingfields } };
                        Settingfields.HBAttributes.CommType = "0";
                    }
                    else
                    {
                        var command = HBList[Settingfields.HBName] as ModifyBumpButton;
                        command.BtnBackGround = ConvertFromString(Settingfields.ModifybtnBackColor);
                        command.BtnForeGround = ConvertFromString(Settingfields.ModifybtnForeColor);
                        command.FaceText = Settingfields.MBtnType == "Qty" ? Settingfields.QtyFaceValue.ToString(ts.QuantityFormat).Length > 9 ? Settingfields.QtyFaceValue.ToString(ts.QuantityFormat).Substring(0, 9) : Settingfields.QtyFaceValue.ToString(ts.QuantityFormat) : Settingfields.PxFaceValue.ToString(ts.PriceDecimalPlaces).Length > 9 ? Settingfields.PxFaceValue.ToString(ts.PriceDecimalPlaces).Substring(0, 9) : Settingfields.PxFaceValue.ToString(ts.PriceDecimalPlaces);
                        command.ToolTip = Settingfields.MBtnType == "Qty" ? Settingfields.QtyFaceValue.ToString(ts.QuantityFormat) : Settingfields.PxFaceValue.ToString(ts.PriceDecimalPlaces);
                        command.ModifyDownCommandParameter = new CommandInfo { Command = "Down", Args = new object[] { Settingfields } };
                        command.ModifyUpCommandParameter = new CommandInfo { Command = "Up", Args = new object[] { Settingfields } };
                    }
                    FlyoutDataContext.IsOpen = false;
                    // Shortcuts may have changed, so all hot-button bindings are removed and
                    // rebuilt from the list, not patched.
                    SetShortCuts(Settingfields, true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// Compares field by field and returns true at the first difference. HBName, HBAlignment,
        /// HBBtnType and MBtnType are not compared, so changing only those counts as no change.
        /// </summary>
        private bool IsChanged(HBSettings Settingfields, HBSettings hBSettings)
        {
            if (hBSettings.HBAttributes.Account != Settingfields.HBAttributes.Account)
                return true;

            if (hBSettings.HBAttributes.Destination != Settingfields.HBAttributes.Destination)
                return true;

            if (hBSettings.HBAttributes.DestinationDesc != Settingfields.HBAttributes.DestinationDesc)
                return true;

            if (hBSettings.HBAttributes.OrderQty != Settingfields.HBAttributes.OrderQty)
                return true;

            if (hBSettings.HBAttributes.CompleteQty != Settingfields.HBAttributes.CompleteQty)
                return true;

            if (hBSettings.HBAttributes.OrdType != Settingfields.HBAttributes.OrdType)
                return true;

            if (hBSettings.HBAttributes.OriginatingUserDesc != Settingfields.HBAttributes.OriginatingUserDesc)
                return true;

            if (hBSettings.HBAttributes.Price != Settingfields.HBAttributes.Price)
                return true;

            if (hBSettings.HBAttributes.Side != Settingfields.HBAttributes.Side)
                return true;

            if (hBSettings.HBAttributes.StatusDesc != Settingfields.HBAttributes.StatusDesc)
                return true;

            if (hBSettings.HBAttributes.StopPx != Settingfields.HBAttributes.StopPx)
                return true;

            if (hBSettings.HBAttributes.TimeInForce != Settingfields.HBAttributes.TimeInForce)
                return true;
            // After the order attributes, the button-level fields are compared: QuickFire, price
            // type, face values, text, colours and both shortcuts.
            if (hBSettings.QuickFire != Settingfields.QuickFire)
                return true;
            
            if (hBSettings.HBPricetype != Settingfields.HBPricetype)
                return true;

            if (hBSettings.PxFaceValue != Settingfields.PxFaceValue)
                return true;

            if (hBSettings.QtyFaceValue != Settingfields.QtyFaceValue)
                return true;

            if (hBSettings.FaceText != Settingfields.FaceText)
                return true;

            if (hBSettings.NewOrdbtnBackColor != Settingfields.NewOrdbtnBackColor)
                return true;

            if (hBSettings.ModifybtnBackColor != Settingfields.ModifybtnBackColor)
                return true;

            if (hBSettings.ModifybtnForeColor != Settingfields.ModifybtnForeColor)
                return true;
            if (hBSettings.NewOrdbtnForeColor != Settingfields.NewOrdbtnForeColor)
                return true;

            if (hBSettings.HBShortCut1 != Settingfields.HBShortCut1)
                return true;

            if (hBSettings.HBShortCut2 != Settingfields.HBShortCut2)
                return true;

            return false;
        }
        /// <summary>
        /// FromFile false asks HBManager to remove the setting, and its event calls back with
        /// FromFile true. That second call drops the control by name, closes the flyout and
        /// rebuilds the shortcuts.
        /// </summary>
        public void RemoveHB(HBSettings Settingfields, bool FromFile)
        {
            try
            {
                if (!FromFile)
                {
                    Client.UI.Managers.HBManager.Instance.RemoveItem(Settingfields);
                    this.MessageBoxService.ShowMessage("Bump Button Deleted", "Information", MessageButton.OK, MessageIcon.Information);
                }
                else
                {
                    // The guard makes removing a name that is not in this strip a no-op.
                    if (HBList.Contains(Settingfields.HBName))
                        HBList.Remove(Settingfields.HBName);

                    FlyoutDataContext.IsOpen = false;
                    SetShortCuts(Settingfields, true);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// Appends one line per failed rule to msg and returns the combined result. QuickFire New
        /// Order buttons need side, order type, non-zero quantity, account, route and TIF. Modify
        /// buttons need a type and a non-zero face value. A linked Level II (ChildOrderInfo set)
        /// accepts only QuickFire or Modify. The duplicate-name and duplicate-shortcut rules assign
        /// msg instead of appending.
        /// </summary>
        private bool ValidateSettings(HBSettings fields, ref string msg)
        {
            bool flag = true;
            
            if (string.IsNullOrEmpty(fields.HBAttributes.Side) && fields.QuickFire == true && fields.HBBtnType == "New Order")
            {
                msg += "Please select the side for QuickFire.\n";
                flag = false;
            }
            if (string.IsNullOrEmpty(fields.HBAttributes.OrdType) && fields.QuickFire == true && fields.HBBtnType == "New Order")
            {
                msg += "Please select the Order Type for QuickFire.\n";
                flag = false;
            }
            if (fields.HBAttributes.CompleteQty == 0 && fields.QuickFire == true && fields.HBBtnType == "New Order")
            {
                msg += "Invalid quantity. \n";
                flag = false;
            }
            // An empty price type fails only for New Order buttons whose OrdType is "2" or "4".
            if (string.IsNullOrEmpty(fields.HBPricetype))
            {
                if (fields.HBAttributes.OrdType == "2" || fields.HBAttributes.OrdType == "4")
                {
                    if (fields.HBBtnType == "New Order")
                    {
                        msg += "Invalid price.\n";
                        flag = false;
                    }
                }
            }
            // A zero StopPx fails only for New Order buttons whose OrdType is "4" or "3".
            if (fields.HBAttributes.StopPx == 0 && fields.HBBtnType == "New Order")
            {
                if (fields.HBAttributes.OrdType == "4" || fields.HBAttributes.OrdType == "3")
                {
                    msg += "Provide the stop price.\n";
                    flag = false;
                }
            }
            if (string.IsNullOrWhiteSpace(fields.FaceText) && fields.HBBtnType == "New Order")
            {
                msg += "Please provide the Face text.\n";
                flag = false;
            }
            if (string.IsNullOrEmpty(fields.HBAttributes.Account) && fields.QuickFire == true && fields.HBBtnType == "New Order")
            {
                msg += "Please select the account for QuickFire.\n";
                flag = false;
            }
            if (string.IsNullOrEmpty(fields.HBAttributes.Destination) && fields.QuickFire == true && fields.HBBtnType == "New Order")
            {
                msg += "Please select the route for QuickFire.\n";
                flag = false;
            }
            if (string.IsNullOrEmpty(fields.HBAttributes.TimeInForce) && fields.QuickFire == true && fields.HBBtnType == "New Order")
            {
                msg += "Please select the TIF for QuickFire.\n";
                flag = false;
            }
            if (fields.HBBtnType == "Modify")
            {
                if (fields.MBtnType == "None" || fields.MBtnType == null)
                {
                    msg += "Please select the modify bumpbutton type.\n";
                    flag = false;
                }
            }
            if (fields.HBBtnType == "Modify" && fields.MBtnType == "Qty" && fields.QtyFaceValue == 0)
            {
                msg += "Cannot create the Bump Button. Invalid Quantity provided.\n";
                flag = false;
            }
            if (fields.HBBtnType == "Modify" && fields.MBtnType == "Price" && fields.PxFaceValue == 0)
            {
                msg += "Cannot create the Bump Button. Invalid Price provided.\n";
                flag = false;
            }
            if (fields.QuickFire == false && ChildOrderInfo != null && fields.HBBtnType == "New Order")
            {
                msg += "You can add only Quickfire/Modify bumpbutton in linked level II.\n";
                flag = false;
            }
            // A shortcut with modifiers but no key is reset to an empty MyKeyGestures on the
            // caller's settings, not reported. For example, Ctrl alone is dropped and saving goes
            // on.
            if (fields.HBShortCut1.modifiers != 0 && fields.HBShortCut1.key == Key.None)
            {
                fields.HBShortCut1 = new MyKeyGestures();
            }
            if (fields.HBShortCut2.modifiers != 0 && fields.HBShortCut2.key == Key.None)
            {
                fields.HBShortCut2 = new MyKeyGestures();
            }
            // Face text is compared after trimming, only against other New Order buttons; the
            // button's own name is excluded. This assignment discards any messages gathered above.
            if (fields.HBBtnType == "New Order" && HBManager.Instance.MainHotButtonsList.Where(x=>x.FaceText.Trim() == fields.FaceText.Trim() && x.HBBtnType == "New Order" && x.HBName != fields.HBName).Count() > 0)
            {
                msg = "Button name already exist.\n";
                flag = false;
            }
            // The new shortcuts are checked against both shortcuts of every other button. Other
            // buttons are told apart by name.
            if (HBManager.Instance.MainHotButtonsList.Any(btnSetting => btnSetting.HBName != fields.HBName && ((!string.IsNullOrEmpty(fields.HBShortCut1.ShortCut)&& (btnSetting.HBShortCut1.ShortCut == fields.HBShortCut1.ShortCut || btnSetting.HBShortCut2.ShortCut == fields.HBShortCut1.ShortCut)) || (!string.IsNullOrEmpty(fields.HBShortCut2.ShortCut) && (btnSetting.HBShortCut1.ShortCut == fields.HBShortCut2.ShortCut || btnSetting.HBShortCut2.ShortCut == fields.HBShortCut2.ShortCut)))))
            {
                // The conflict returns at once with only this message, before the
                // duplicate-setting check. Empty shortcut strings are skipped, so buttons without
                // shortcuts never conflict.
                msg = "Shortcut already exist.\n";
                return false;
            }
            // Modify duplicates share MBtnType and both face values. For example, two Qty buttons
            // of 100 with PxFaceValue 0 conflict. New Order duplicates share all listed attributes
            // plus the price type, where two empty price types count as equal. The button's own
            // name is excluded, so re-saving an unchanged edit does not match itself.
            if (fields.HBBtnType.Equals("Modify") && HBManager.Instance.MainHotButtonsList.Any(btnSetting => btnSetting.HBBtnType == "Modify" && btnSetting.MBtnType == fields.MBtnType && btnSetting.QtyFaceValue == fields.QtyFaceValue && btnSetting.PxFaceValue == fields.PxFaceValue && btnSetting.HBName != fields.HBName)
                || (fields.HBBtnType.Equals("New Order") && HBManager.Instance.MainHotButtonsList.Any(btnSetting => btnSetting.HBBtnType == "New Order" && btnSetting.HBAttributes.CompleteQty == fields.HBAttributes.CompleteQty && btnSetting.HBAttributes.Account == fields.HBAttributes.Account && btnSetting.HBAttributes.Destination == fields.HBAttributes.Destination && btnSetting.HBAttributes.Side == fields.HBAttributes.Side && btnSetting.HBAttributes.Price == fields.HBAttributes.Price && btnSetting.HBAttributes.OrdType == fields.HBAttributes.OrdType && btnSetting.HBAttributes.StopPx == fields.HBAttributes.StopPx && btnSetting.HBAttributes.TimeInForce == fields.HBAttributes.TimeInForce && btnSetting.HBName != fields.HBName
                && ((!string.IsNullOrEmpty(btnSetting.HBPricetype) && !string.IsNullOrEmpty(fields.HBPricetype) && btnSetting.HBPricetype == fields.HBPricetype) || (string.IsNullOrEmpty(btnSetting.HBPricetype) && string.IsNullOrEmpty(fields.HBPricetype))))))
            {
                msg += "Button already exists with same setting.\n";
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// BrushConverter accepts named colours such as "LimeGreen" as well as hex strings, and
        /// throws on text it cannot parse. The callers run it inside their try blocks.
        /// </summary>
        private Brush ConvertFromString(string color)
        {
            return (Brush)new BrushConverter().ConvertFromString(color);
        }

        /// <summary>
        /// The same object as HBManager's MainHotButtonsList, assigned in the constructor.
        /// </summary>
        private Client.Global.CustomCollections.ObservableKeyedCollection<string, Client.UI.Settings.HBSettings> HBBttonsList;

        public virtual GeneralSettings GeneralWindowSettings { get; set; } = Managers.Settings.Instance.GeneralSettings;
        public virtual FlyoutViewModel FlyoutDataContext { get; set; }
        public virtual BindableOEMessage OrderInfo { get; set; }
        public virtual L1Quote QuoteInfo { get; set; }
        public virtual Order ChildOrderInfo { get; set; }
        public System.Windows.Input.InputBindingCollection InputBindings;
        public virtual object Parameter { get; set; }
        public virtual L2Settings L2Settings { get; set; }
        /// <summary>
        /// Ticket settings taken from L2Settings. They supply the QuantityFormat and
        /// PriceDecimalPlaces format strings for the face text and tooltips.
        /// </summary>
        public virtual TicketSettings ts { get; set; }
        private bool isOrderCreationAllowed;
        private bool isModifyCancelAllowed;
        public virtual ModifierKeys ShortModifier { get; set; }
        public virtual Key ShortKey { get; set; }
        public virtual object SortcutCommandParam { get; set; }

        /// <summary>
        /// The generated subclass overrides this getter and looks the service up in parent view
        /// models first. The base body returning null is never what callers see.
        /// </summary>
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBoxService { get { return null; } }
        /// <summary>
        /// The window that receives the shortcuts, set only by OnLoad.
        /// </summary>
        private ThemedWindow _levelIIWindow;

        private System.Windows.Threading.Dispatcher GUIThread;

        /// <summary>
        /// Handles a New Order press. It clones the stored attributes and prices the clone from the
        /// live quote by price type. A QuickFire button sends it straight to OrderManager; any
        /// other button copies the values into the parent's OrderInfo. A non-QuickFire press in a
        /// linked Level II is refused first.
        /// </summary>
        public void CreateOrder(HBSettings settings)
        {
            try
            {
                _logger.Info("{Class} : {Method}, Creating new order using HotButton {FaceText}", nameof(HotButtonViewModel), nameof(CreateOrder), settings.FaceText );
                if (ChildOrderInfo != null && settings.QuickFire == false)
                {
                    _logger.Info("{Class} : {Method}, Can not populate QOE for linked levelII window.", nameof(HotButtonViewModel), nameof(CreateOrder));
                    this.MessageBoxService.ShowMessage("Can not populate QOE for linked levelII window.", "Warning", MessageButton.OK, MessageIcon.Error);                    
                    return;
                }

                var attribute = settings.HBAttributes.ReturnHBAttributeCloneObject();

                // Without a quote, or with an unmatched or empty price type, the stored price from
                // the settings is kept.
                if (QuoteInfo.Quote != null)
                {
                    if (settings.HBPricetype == "Ask")
                    {
                        attribute.Price = Convert.ToDecimal(QuoteInfo.Quote.Ask);
                    }
                    else if (settings.HBPricetype == "Bid")
                    {
                        attribute.Price = Convert.ToDecimal(QuoteInfo.Quote.Bid);

                    }
                    else if (settings.HBPricetype == "Last")
                    {
                        attribute.Price = Convert.ToDecimal(QuoteInfo.Quote.DisplayLast);
                    }
                    else if (settings.HBPricetype == "Mid")
                    {
                        // Mid is the plain average. For example, Ask 10.10 and Bid 10.00 give
                        // 10.05.
                        attribute.Price = (Convert.ToDecimal(QuoteInfo.Quote.Ask) + Convert.ToDecimal(QuoteInfo.Quote.Bid)) / 2;
                    }
                }
                // OrdType "1" or "3" sends price 0, whatever the quote gave. OrdType "4" or "3"
                // takes StopPx from the stored settings.
                if (attribute.OrdType == "1" || attribute.OrdType == "3")
                    attribute.Price = 0;
                if (attribute.OrdType == "4" || attribute.OrdType == "3")
                    attribute.StopPx = settings.HBAttributes.StopPx;
                // TimeInForce "6" expires at the next local midnight, the start of tomorrow's
                // date.
                if (attribute.TimeInForce == "6")
                    attribute.ExpireTime = DateTime.Now.Date.AddDays(1);
                
                if (settings.QuickFire == true)
                {
                    attribute.Symbol = QuoteInfo.Symbol;
                    // Fractional and non-fractional orders get different MessageTag/SubMessageTag
                    // pairs before sending.
                    if (attribute.IsFractional)
                    {
                        attribute.MessageTag = 510;
                        attribute.SubMessageTag = 573;
                    }
                    else
                    {
                        attribute.MessageTag = 68;
                        attribute.SubMessageTag = 0;
                    }
                    attribute.CommType = "\0";
                    Position Pos = new Position();

                    // A position is looked up only when Side is not "1". Otherwise an empty
                    // Position goes to the fat-finger checks.
                    if (attribute.Side != "1")
                        Pos = UIHelper.GetPosition(attribute.Symbol, attribute.Account);

                    // The check result string goes to SendOrder with the other arguments;
                    // OrderManager decides what to do with it.
                    string OrderCheck = UIHelper.OrderFatFingerChecks(attribute, null, QuoteInfo, GeneralWindowSettings, Pos, ts);

                    Managers.OrderManager.Instance.PerformAction(new CommandInfo { Command = "SendOrder", Args = new object[] { attribute, MessageBoxService, L2Settings.IsConfirmationMessageboxAllowed, L2Settings.TicketSettings, OrderCheck, false, 0, Managers.PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsLocateAllowed"), Managers.PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsFractionalOrdersAllowed") } });

                    // After the send, the stored settings' CommType is set to "0", while the clone
                    // that was sent carried "\0".
                    settings.HBAttributes.CommType = "0";
                }
                else
                {
                    // A non-QuickFire press first notifies the Level II window view model through
                    // BumpButtonTrigger. It then fills the parent's order entry fields. Side,
                    // Symbol and ExpireTime are not copied.
                    var levelIIViewModel = ParentViewModel as LevelIIViewModel;
                    if (levelIIViewModel != null)
                    {
                        var levelIIWindowViewModel = levelIIViewModel.ParentViewModel as LevelIIWindowViewModel;
                        if (levelIIWindowViewModel != null)
                        {
                            levelIIWindowViewModel.BumpButtonTrigger();
                        }
                    }
                    OrderInfo.CompleteQty = attribute.CompleteQty;
                    OrderInfo.OrderQty = attribute.OrderQty;
                    OrderInfo.OrdType = attribute.OrdType;
                    OrderInfo.Price = attribute.Price;
                    OrderInfo.StopPx = attribute.StopPx;
                    OrderInfo.Account = attribute.Account;
                    OrderInfo.Destination = attribute.Destination;
                    OrderInfo.TimeInForce = attribute.TimeInForce;
                }
            }
            catch (Exception ex)
            {
                _logger.Error( ex,ex.Message);
            }
        }
        /// <summary>
        /// Handles Up and Down presses against the linked child order. The checks run in this
        /// order: modify mode, fractional order, ValidateModifyOrder, then status. It then builds a
        /// replace request with the quantity or price stepped by the face value and rejects a
        /// non-positive quantity or a negative price. Finally it runs fat-finger checks and sends
        /// ReplaceOrder.
        /// </summary>
        public void ModifyOrder(HBSettings settings, bool IsIncreased)
        {
            try
            {
                _logger.Info("{Class} : {Method}, Send modify order request using hotbutton", nameof(HotButtonViewModel), nameof(ModifyOrder));
                var viewModel = ParentViewModel as LevelIIViewModel;
                if (viewModel != null && !viewModel.IsModify && settings.HBBtnType == "Modify")
                    return;

                if (ChildOrderInfo != null)
                {
                    if (ChildOrderInfo.IsFractional)
                    {
                        this.MessageBoxService.ShowMessage("Can't modify the fractional quantity order.", "Fractional Order", MessageButton.OK, MessageIcon.Information);
                        return;
                    }
                    string errorMsg = string.Empty;
                    // ValidateModifyOrder returns true when there is an error, and errorMsg then
                    // holds the text shown.
                    if (ValidateModifyOrder(settings, ref errorMsg))
                    {
                        this.MessageBoxService.ShowMessage(errorMsg, "Error", MessageButton.OK, MessageIcon.Error);
                        return;
                    }
                    // An empty status string means the order may be modified. Any other value is
                    // shown as the reason it cannot be.
                    var status = Validator.CheckOrderStatus(ChildOrderInfo.StatusDesc);
                    if (string.IsNullOrEmpty(status))
                    {
                        var attributes = new BindableOEMessage()
                        {
                            QOrderID = ChildOrderInfo.QOrderID,
                            Symbol = ChildOrderInfo.Symbol,
                            TimeInForce = ChildOrderInfo.TimeInForce,
                            OrdType = ChildOrderInfo.OrdType,
                            Side = ChildOrderInfo.Side,
                            Account = ChildOrderInfo.Account,
                            Destination = ChildOrderInfo.Destination,
                            DestinationDesc = ChildOrderInfo.DestinationDesc,
                            ClientID = ChildOrderInfo.ClientID,
                            MaxFloor = ChildOrderInfo.MaxFloor
                        };
                        var orderQty = ChildOrderInfo.OrderQty;
                        var price = ChildOrderInfo.Price;
                        var stopPx = ChildOrderInfo.StopPx;
                        var pxFaceValue = (double)0;
                        long qtyFaceValue = 0;
                        if (settings.MBtnType == "Qty")
                        {
                            qtyFaceValue = settings.QtyFaceValue;
                            // For example, an order quantity of 500 with a face value of 100
                            // becomes 600 on Up and 400 on Down. Down from 100 gives 0, which the
                            // quantity check below rejects.
                            attributes.OrderQty = IsIncreased ? orderQty + qtyFaceValue : orderQty - qtyFaceValue;
                            attributes.Price = Convert.ToDecimal(price);
                            attributes.StopPx = Convert.ToDecimal(stopPx);
                        }
                        else if (settings.MBtnType == "Price")
                        {
                            pxFaceValue = settings.PxFaceValue;
                            if ((attributes.OrdType == "1" || attributes.OrdType == "3") && QuoteInfo != null)
                            {
                                price = (double)QuoteInfo.Quote.DisplayLast;
                                attributes.Price = Convert.ToDecimal(IsIncreased ? price + pxFaceValue : price - pxFaceValue);
                                attributes.OrderQty = orderQty;
                                attributes.StopPx = Convert.ToDecimal(stopPx);
                                attributes.OrdType = attributes.OrdType == "1" ? "2" : "4";
                            }
                            else
                            {
                                // Price is stepped in double and then converted to decimal. For
                                // example, 10.50 with a face value of 0.25 becomes 10.75 on Up and
                                // 10.25 on Down.
                                attributes.Price = Convert.ToDecimal(IsIncreased ? price + pxFaceValue : price - pxFaceValue);
                                attributes.OrderQty = orderQty;
                                attributes.StopPx = Convert.ToDecimal(stopPx);
                            }
                        }

                        // Zero counts as invalid here, as do negative quantities.
                        if (attributes.OrderQty <= 0)
                        {
                            this.MessageBoxService.ShowMessage("Quantity Can not be less than zero.", "Warning", MessageButton.OK, MessageIcon.Error);
                            return;
                        }
                        // A price of exactly 0 passes; only negative prices are rejected.
                        if (attributes.Price < 0)
                        {
                            this.MessageBoxService.ShowMessage("Price can not be less than zero.", "Warning", MessageButton.OK, MessageIcon.Error);
                            return;
                        }

                        Position Pos = new Position();

                        if (attributes.Side != "1")
                            Pos = UIHelper.GetPosition(attributes.Symbol, attributes.Account);

                        string modifyOrderCheck = UIHelper.OrderFatFingerChecks(attributes, null, QuoteInfo, GeneralWindowSettings, Pos, ts);

                        // The child order's CumQty is passed with the replace request.
                        Managers.OrderManager.Instance.PerformAction(new CommandInfo { Command = "ReplaceOrder", Args = new object[] { attributes, MessageBoxService, L2Settings.IsConfirmationMessageboxAllowed, L2Settings.TicketSettings, modifyOrderCheck, ChildOrderInfo.CumQty } });
                    }
                    else
                    {
                        this.MessageBoxService.ShowMessage(status, "Warning", MessageButton.OK, MessageIcon.Error);
                    }
                }
                else
                {
                    this.MessageBoxService.ShowMessage("No order exists or selected", "Information", MessageButton.OK, MessageIcon.Information);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Error( ex, ex.Message);
            }
        }
        /// <summary>
        /// Returns true, with a message, only for price buttons on orders whose OrdType is "1" or
        /// "3". Quantity buttons always pass.
        /// </summary>
        private Boolean ValidateModifyOrder(HBSettings settings, ref string errorMsg)
        {
            if (settings.MBtnType == "Price")
            {

                if (ChildOrderInfo?.OrdType == "1" || ChildOrderInfo?.OrdType == "3")
                {
                    errorMsg = "Can not modify price of market/stop order";
                    return true;
                }
            }
            return false;
        }
        public DelegateCommand<object> HBCommand { get; private set; }
        /// <summary>
        /// Dispatches on CommandInfo.Command. Args[0] must be an HBSettings, or the cast throws.
        /// Unknown commands do nothing. SaveHB, EditHB and RemoveHB are not built in this class.
        /// NewOrdBumpButton, Up and Down come from the controls and key bindings created here.
        /// </summary>
        public void HBCommandExecute(object parameter)
        {
            var botPos = parameter as CommandInfo;
            HBSettings settings = (HBSettings)botPos.Args[0];
            switch (botPos.Command)
            {
                case "SaveHB":
                    AddButtons(settings, settings.HBAlignment, false);
                    break;
                case "EditHB":
                    EditHB(settings, false);
                    break;
                case "RemoveHB":
                    RemoveHB(settings, false);
                    break;
                case "NewOrdBumpButton":
                    CreateOrder(settings);
                    break;
                case "Down":
                    ModifyOrder(settings, false);
                    break;
                case "Up":
                    ModifyOrder(settings, true);
                    break;
            }
        }
        /// <summary>
        /// Only a null parameter disables the command. Permissions are enforced earlier, when
        /// buttons and bindings are created.
        /// </summary>
        public bool HBCommandCanExecute(object parameter)
        {
            return parameter != null;
        }
    }
}
