/*
 * Backs a form for adding a new position or modifying an existing one, including option contracts.
 * Setup happens when the parent is assigned: OnParentViewModelChanged copies flags and a firm
 * filter from a ModifyPositionWindowViewModel, fills the account list, subscribes to one of three
 * settings objects, and takes the parent's position when modifying or trading options. AddPosition
 * and UpdatePosition both turn the unsigned displayed quantity into a signed one, validate,
 * optionally ask for confirmation, map Position to a PositionDTO and send a SAVE_OR_UPDATE request
 * to the position service, closing the window after a non-error reply. Symbol search keeps one
 * lookup in flight and repeats with the newest hint, while IsOpen and related flags drive the
 * option chain popup.
 */
using AutoMapper;
using Client.Communication.DTOs;
using Client.Global.Extensions;
using Client.LibBO.DTOs;
using Client.LibBO.Transactional;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.Providers.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using Client.Services.Services;
using Client.Services.Interfaces;
using NLog;
using DynamicData;
using System.Globalization;
using Client.Global.CustomCollections;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// The DevExpress POCO proxy generated for this class raises change notifications for its
    /// virtual properties and calls OnParentViewModelChanged whenever ParentViewModel is set.
    /// </summary>
    [POCOViewModel]
    public class ModifyPositionViewModel : ISupportParentViewModel, IOptionChainData
    {
        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual object ParentViewModel { get; set; }
        /// <summary>
        /// Not virtual, so the proxy raises no change notification for it. Its value is copied from
        /// whichever settings object OnParentViewModelChanged picked, and the matching handler
        /// keeps it current.
        /// </summary>
        public bool IsConfirmationMessageboxAllowed { get; set; }
        /// <summary>
        /// Returns null here. The POCO proxy overrides this virtual getter to return the service
        /// registered on the view, and the same applies to MessageBox.
        /// </summary>
        public virtual ICurrentWindowService WindowService { get { return null; } }
        protected virtual ICustomMessageBoxService MessageBox { get { return null; } }
        public virtual string WaitIndicatorText { get; set; } = "Checking Data...";
        public virtual bool IsModify { get; set; }
        /// <summary>
        /// Set to the first filtered account in OnParentViewModelChanged, or to StaticData's
        /// default account by ClearFields.
        /// </summary>
        public virtual object cmbAccountSelected { get; set; }
        public virtual ObservableKeyedCollection<string, ExpandoObject> cmbAccounts { get; set; }
        public virtual bool CloseAfterSelection { get; set; } = true;
        public virtual DateTime ExpiryDate { get; set; } = DateTime.Now.Date;
        /// <summary>
        /// Empty means no choice. SetOptionContract fills it with "0" or "1", and AddPosition
        /// stores the character code of that single character in Position.PutOrCall.
        /// </summary>
        public virtual string PutOrCall { get; set; } = "";
        public virtual Position Position { get; set; }
        public virtual PositionWindowSettings PositionWindowSettings { get; set; }
        public virtual OptionPositionWindowSettings OptionPositionWindowSettings { get; set; }
        public virtual PortfolioSummaryWindowSettings PortfolioSummaryWindowSettings { get; set; }
        public virtual TextFormatter Textformat { get; set; }
        public virtual bool PopupDataFilled { get; set; }
        public virtual IDictionary<string, object> OldPosition { get; set; }
        public virtual DateTime CurrentDate { get; set; } = DateTime.Today;
        public virtual bool IsOpen { get; set; }
        public virtual bool IsFlyoutClosed { get; set; }
        public virtual bool IsShowOptionsChain { get; set; }
        public virtual bool IsWaitIndicatorVisible { get; set; }
        public virtual bool IsCheckForOptionChainData { get; set; }
        /// <summary>
        /// Null while Position is null.
        /// </summary>
        public string SymbolForChainData => Position?.Symbol;
        /// <summary>
        /// Set by CloseOptionSymbolPopUp and never cleared here.
        /// </summary>
        public virtual bool IsDisposeRequired { get; set; }
        private readonly ISymbolLookupService _symbolLookupService = new SymbolLookupService();
        /// <summary>
        /// Captured on focus or before each edit, then compared in SymbolLostFocus to decide
        /// whether the symbol changed.
        /// </summary>
        public virtual string OldSymbol { get; set; }
        /// <summary>
        /// Replaced as a whole by each successful lookup rather than updated item by item.
        /// </summary>
        public virtual IList<SymbolLookupDetail> MruList { get; set; } = new ObservableCollection<SymbolLookupDetail>();
        /// <summary>
        /// _lastSymbolHint is the newest trimmed hint, _isSearchInprogress allows one lookup at a
        /// time, and _symbolSearching is the hint that lookup is running for.
        /// </summary>
        private string _lastSymbolHint = "";
        private bool _isSearchInprogress = false;
        private string _symbolSearching = "";
        public virtual bool IsOptionTrade { get; set; }
        public virtual List<string> FirmAccount { get; set; }
        public virtual string FilteredFirm { get; set; }


        public virtual List<string> PositionTypes { get; set; }

        /// <summary>
        /// Always shown as a positive number. Update_CompleteExecQty applies the sign from
        /// PositionString before each save.
        /// </summary>
        public virtual decimal DisplayPositiveQty { get; set; }

        private AutoMapper.Mapper mapper { get; set; }


        public ModifyPositionViewModel()
        {
            // Only Position to PositionDTO is mapped, which is all AddPosition and UpdatePosition
            // need.
            var config = new AutoMapper.MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Position, PositionDTO>();
            });
            mapper = new AutoMapper.Mapper(config);
            // "SHORT" must match the string Update_CompleteExecQty checks for the negative sign.
            PositionTypes = new List<string> { "LONG", "SHORT" };

            // Items are keyed by their "Value" entry, the same entry written to Position.Account
            // in OnParentViewModelChanged.
            cmbAccounts = new ObservableKeyedCollection<string, ExpandoObject>(x => x.GetValue<string>("Value"));
        }
        public void SearchSymbol(string symbolHint)
        {
            
            // Writes the raw hint before the empty check, so clearing the box also clears
            // Position.Symbol. Position must already exist.
            Position.Symbol = symbolHint;

            if (symbolHint is null || symbolHint.Trim() == "") return;
            
            _lastSymbolHint = symbolHint.Trim();

            // Example: typing "A", "AB", "ABC" quickly. The first call starts a lookup for "A".
            // The next two only set _lastSymbolHint to "ABC". When "A" finishes, the second
            // continuation sees "ABC" differs from "A" and searches again.
            if (!_isSearchInprogress)
            {
                _isSearchInprogress = true;
                _symbolSearching = _lastSymbolHint;

                // Continuations run on a pool thread, so MruList is assigned off the UI thread. A
                // faulted lookup leaves MruList as it was, and _isSearchInprogress is still cleared.
                _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching).ContinueWith(tsk =>
                {
                    if (tsk.IsCompletedSuccessfully)
                        MruList = tsk.Result;
                    _isSearchInprogress = false;
                }).ContinueWith(tsk =>
                {
                    // Runs after the first continuation has cleared the flag, so the recursive
                    // call can start a new lookup. If no newer hint came in, the chain stops here.
                    if (_lastSymbolHint != _symbolSearching)
                    {
                        SearchSymbol(_lastSymbolHint);
                    }
                });

            }
        }
        public void SearchSymbolChosen(string symbol)
        {
            // Sets the symbol without starting a lookup.
            Position.Symbol = symbol;
        }
        public void Initialize()
        {
            // Only logs. OnParentViewModelChanged calls it last.
            _logger.Info("{Class} : {Method}, Initializing Data.", "ModifyPositionViewModel", "Initialize");
        }
        protected virtual void OnParentViewModelChanged()
        {
            _logger.Info("{Class} : {Method}, Loading ModifyPositionView window.", "ModifyPositionViewModel", "OnParentViewModelChanged");

            // With no parent nothing is configured. A parent of any other type only gets the
            // PropertyChanged subscription and the Initialize call.
            if (ParentViewModel == null)
            {
                return;
            }

            INotifyPropertyChanged parentViewModelAsNotifyPropertyChanged = ParentViewModel as INotifyPropertyChanged;
            if (parentViewModelAsNotifyPropertyChanged != null)
            {
                parentViewModelAsNotifyPropertyChanged.PropertyChanged += NotifyProperty_PropertyChanged;
            }

            var senderViewModel = (ParentViewModel as ModifyPositionWindowViewModel);
            if (senderViewModel != null)
            {
                _logger.Info("{Class} : {Method}, Setting fields from modify position view.", "ModifyPositionViewModel", "OnParentViewModelChanged");
                IsModify = senderViewModel.IsModify;
                FirmAccount = senderViewModel.FirmAccount;
                FilteredFirm = senderViewModel.FilteredFirm;
                // With no firm filter every account is offered. Otherwise an account is kept only
                // when its "Booth" equals FilteredFirm and its "ID" is in FirmAccount, so
                // FirmAccount must be set whenever FilteredFirm is.
                if (string.IsNullOrEmpty(FilteredFirm))
                {
                    cmbAccounts.AddRange(StaticData.Instance.CmbAccounts);
                }
                else
                {
                    cmbAccounts.AddRange(StaticData.Instance.CmbAccounts.Where(item => item.GetValueOrDefault("Booth", "") == FilteredFirm && FirmAccount.Contains(item.GetValueOrDefault("ID", ""))));
                }

                IsOptionTrade = senderViewModel.PositionInfo.IsOptionTrade;
                // Portfolio summary settings take precedence. Otherwise option trades use the
                // option settings and everything else uses the plain position settings. Each
                // handler keeps the confirmation flag and Textformat in step with later setting
                // changes.
                if (!senderViewModel.IsOpenedFromPortfolioSummary)
                {
                    if (IsOptionTrade)
                    {
                        OptionPositionWindowSettings = Managers.Settings.Instance.OptionPositionWindowSettings;
                        OptionPositionWindowSettings.PropertyChanged += OptionPositionWindowSettings_PropertyChanged;
                        IsConfirmationMessageboxAllowed = OptionPositionWindowSettings.IsConfirmationMessageboxAllowed;
                        Textformat = OptionPositionWindowSettings.Textformat;
                    }
                    else
                    {
                        PositionWindowSettings = Managers.Settings.Instance.PositionWindowSettings;
                        PositionWindowSettings.PropertyChanged += PositionWindowSettings_PropertyChanged;
                        IsConfirmationMessageboxAllowed = PositionWindowSettings.IsConfirmationMessageboxAllowed;
                        Textformat = PositionWindowSettings.Textformat;
                    }
                }
                else
                {
                    PortfolioSummaryWindowSettings = Managers.Settings.Instance.PortfolioSummaryWindowSettings;
                    PortfolioSummaryWindowSettings.PropertyChanged += PortfolioSummaryWindowSettings_PropertyChanged;
                    IsConfirmationMessageboxAllowed = PortfolioSummaryWindowSettings.IsConfirmationMessageBoxAllowed;
                    Textformat = PortfolioSummaryWindowSettings.Textformat;
                }

                // A plain add starts from an empty position. Modifying and option trades replace
                // it with the parent's cloned position below.
                Position = new Position();

                if (IsModify)
                {
                    Position = (Position)senderViewModel.PositionInfo.Clone();
                    // Comment is cleared before the snapshot. CheckPositionModified compares
                    // CompleteExecQty, AvgPrice and PositionString against the snapshot, and
                    // CheckBoxVsShortModifiedPosition compares PositionString.
                    var oldPosition = new ExpandoObject() as IDictionary<string, object>;
                    Position.Comment = "";
                    UIHelper.FillData(ref oldPosition, Position.properties, Position);
                    OldPosition = oldPosition;
                    // A stored quantity of -100 is displayed as 100. The sign comes back from
                    // PositionString on save.
                    DisplayPositiveQty = Math.Abs(Position.CompleteExecQty);
                }
                else if (IsOptionTrade)
                    Position = (Position)senderViewModel.PositionInfo.Clone();
                // Runs after Position has been replaced, so the preselected account is written to
                // the position that will be saved.
                if (!string.IsNullOrEmpty(FilteredFirm) && cmbAccounts.Any())
                {
                    cmbAccountSelected = cmbAccounts[0];
                    Position.Account = cmbAccounts[0]?.GetValueOrDefault<string>("Value", "");
                }
            }
          
            Initialize();
        }

        private void PortfolioSummaryWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike the other two settings handlers, this one checks its settings object for
            // null.
            if (PortfolioSummaryWindowSettings != null)
            {
                IsConfirmationMessageboxAllowed = PortfolioSummaryWindowSettings.IsConfirmationMessageBoxAllowed;
                Textformat = PortfolioSummaryWindowSettings.Textformat;
            }
        }

        private void OptionPositionWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsConfirmationMessageboxAllowed = OptionPositionWindowSettings.IsConfirmationMessageboxAllowed;
            Textformat = OptionPositionWindowSettings.Textformat;
        }

        private void PositionWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsConfirmationMessageboxAllowed = PositionWindowSettings.IsConfirmationMessageboxAllowed;
            Textformat = PositionWindowSettings.Textformat;
        }

        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel == null) return;

            // Reads the property name but acts on no parent property yet.
            var propertyName = e.PropertyName;

        }
        public void AddPosition()
        {
            // Option fields come from ExpiryDate. MaturityDay is its day of the month,
            // MaturityMonthYear is "yyyy-MM", and OptionDesc joins the symbol, the "MMM dd, yyyy"
            // expiry, the formatted strike and the put/call name.
            if (IsOptionTrade)
            {
                Position.ExpiryDate = ExpiryDate.ToString();
                // An empty PutOrCall gives 0. Char.Parse throws unless the string is exactly one
                // character.
                Position.PutOrCall = string.IsNullOrEmpty(PutOrCall) ? 0 : Convert.ToInt32((char)Char.Parse(PutOrCall));
                Position.MaturityDay = ExpiryDate.Day;
                Position.MaturityMonthYear = ExpiryDate.ToString("yyyy-MM");
                Position.OptionDesc = $"{Position.Symbol} {ExpiryDate.ToString("MMM dd, yyyy")} {Position.StrikePrice.ToStrikePriceFormat()} {(UI.Data.PutCall)Position.PutOrCall}";
            }
            // Signs the quantity before validation, so validation and the summary see the stored
            // sign.
            Update_CompleteExecQty();
            Position position = Position;
            var validationMessage = UIHelper.ValidatePositionFeilds(ref position);
            if (string.IsNullOrEmpty(validationMessage))
            {
                UIHelper.UpdatePosition(ref position);

                position.PositionOperation = (int)PositionOperation.Add;
                position.OriginatingUserDesc = StaticData.Instance.OriginatingUserDesc;

                // The summary is formatted with the Textformat from the chosen settings.
                var confirmationMessage = UIHelper.GetPositionSummary(Position, Textformat);

                // The || short-circuits, so with confirmation turned off no box appears and the
                // save goes ahead.
                if (!IsConfirmationMessageboxAllowed || MessageBox.ShowMessage(confirmationMessage, "Add New Confirmation", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                {
                    List<PositionDTO> dtoList = new List<PositionDTO>();
                    dtoList.Add(mapper.Map<PositionDTO>(position));

                    // One-item list keyed by the position ID in the "Positions" cache,
                    // authenticated with the JWT token held in StaticData.
                    QueryRequestDTO queryRequestDTO = new QueryRequestDTO()
                    {
                        Cache = "Positions",
                        JWTToken = StaticData.Instance.JWTToken,
                        Key = position.ID,
                        RequestType = Client.Communication.DTOs.ENSQLOperationType.SAVE_OR_UPDATE,
                        Data = RequestData.Create<PositionDTO>(dtoList)
                    };

                    var ret = Helper.SendDatatoServiceProvider("PositionService", queryRequestDTO);
                    // An empty reply shows nothing and leaves the window open.
                    if (!string.IsNullOrEmpty(ret.ToString()))
                    {
                        ServerResponse serverResponse = UIHelper.ProcessServerResponse(ret.ToString());
                        if (serverResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                        {
                            MessageBox.ShowMessage(serverResponse.Message, "Error", MessageButton.OK, MessageIcon.Error);
                        }
                        else
                        {
                            // Resets the form before the window closes.
                            Position = new Position();
                            WindowService.Close();
                        }
                    }
                }
            }
            else
            {
                MessageBox.ShowMessage(validationMessage, "Error", MessageButton.OK, MessageIcon.Error);
            }
        }
        public void UpdatePosition()
        {
            // Order: sign the quantity, require a change from the snapshot, block long/short flips
            // on box-vs-short accounts, rebuild the option expiry, prepare, validate, confirm,
            // then send.
            Update_CompleteExecQty();
            if (CheckPositionModified())
            {
                if (CheckBoxVsShortModifiedPosition())
                {
                    MessageBox.ShowMessage("Can not modify Position from " + (OldPosition.GetValueOrDefault("PositionString", "") ?.ToString()) + " to " + Position.PositionString + " in BoxVsShort Account.", "Error", MessageButton.OK, MessageIcon.Error);
                }
                else
                {

                    // "yyyy-MM" parses to the 1st of that month, so MaturityDay 15 adds 14 days
                    // and lands on the 15th. If parsing fails, ExpiryDate is left as it was.
                    if (IsOptionTrade && !string.IsNullOrEmpty(Position.MaturityMonthYearDesc) && Position.MaturityDay != 0 && DateTime.TryParseExact(Position.MaturityMonthYearDesc, "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime res))
                    {
                        Position.ExpiryDate = res.AddDays(Position.MaturityDay - 1).ToString();
                    }
                    Position position = Position;
                    UIHelper.UpdatePosition(ref position);
                    position.PositionOperation = (int)PositionOperation.Update;
                    position.OriginatingUserDesc = StaticData.Instance.OriginatingUserDesc;
                    // Here validation runs after UIHelper.UpdatePosition and the operation fields
                    // are set, the reverse of AddPosition.
                    var validationMessage = UIHelper.ValidatePositionFeilds(ref position);

                    if (string.IsNullOrEmpty(validationMessage))
                    {
                        var confirmationMessage = UIHelper.GetPositionSummary(Position, Textformat, true);

                        if (!IsConfirmationMessageboxAllowed || MessageBox.ShowMessage(confirmationMessage, "Update Confirmation", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                        {
                            List<PositionDTO> dtoList = new List<PositionDTO>();
                            dtoList.Add(mapper.Map<PositionDTO>(position));

                            QueryRequestDTO queryRequestDTO = new QueryRequestDTO()
                            {
                                Cache = "Positions",
                                JWTToken = StaticData.Instance.JWTToken,
                                Key = position.ID,
                                RequestType = Client.Communication.DTOs.ENSQLOperationType.SAVE_OR_UPDATE,
                                Data = RequestData.Create<PositionDTO>(dtoList)
                            };

                            var ret = Helper.SendDatatoServiceProvider("PositionService", queryRequestDTO);
                            if (!string.IsNullOrEmpty(ret.ToString()))
                            {
                                ServerResponse serverResponse = UIHelper.ProcessServerResponse(ret.ToString());

                                if (serverResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
                                {
                                    MessageBox.ShowMessage(serverResponse.Message, "Error", MessageButton.OK, MessageIcon.Error);
                                }
                                else if (WindowService is CurrentWindowService currentWindowService && currentWindowService.ActualWindow != null)
                                {
                                    WindowService.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.ShowMessage(validationMessage, "Error", MessageButton.OK, MessageIcon.Error);
                    }
                }
            }
            else
            {
                // Shown when OldPosition is null (add mode) or when quantity, average price and
                // position type all match the snapshot.
                MessageBox.ShowMessage("Kindly Modify this position to proceed", "Error", MessageButton.OK, MessageIcon.Error);
            }

        }

        public void Update_CompleteExecQty()
        {
            // PositionString "SHORT" with DisplayPositiveQty 100 gives -100. Any other value,
            // including empty or "LONG", gives 100.
            if (!string.IsNullOrEmpty(Position.PositionString) && Position.PositionString == "SHORT")
            {
                Position.CompleteExecQty = DisplayPositiveQty * -1;
            }
            else
            {
                Position.CompleteExecQty = DisplayPositiveQty;
            }
        }

        public bool CheckPositionModified()
        {
            // Any one of the three differences counts as a modification. Without a snapshot the
            // answer is false.
            if ((OldPosition != null) && ((decimal)OldPosition.GetValueOrDefault("CompleteExecQty", 0) != Position.CompleteExecQty || (decimal)OldPosition.GetValueOrDefault("AvgPrice", 0) != Position.AvgPrice || (string)OldPosition.GetValueOrDefault("PositionString", "") != Position.PositionString))
                return true;
            return false;
        }



        // In case of Boxvsshort Account cant modify Position from long to shor and vice versa
        public bool CheckBoxVsShortModifiedPosition()
        {
            // Looks the account up by Position.Account in StaticData's account list. An empty new
            // PositionString never blocks the update.
            if ((StaticData.Instance.CmbAccounts[Position.Account].GetValueOrDefault("IsBoxvsShort",false)) && !string.IsNullOrEmpty(Position.PositionString) && (string)OldPosition.GetValueOrDefault("PositionString", "") != Position.PositionString)
                return true;
            return false;
        }

        public void ClearFields()
        {
            // In add mode the whole position is replaced but its option flag is kept, an open
            // option popup is closed, and the account and put/call choice go back to their
            // defaults. In modify mode only the editable values are cleared, so symbol, account
            // and ID stay.
            if (!IsModify)
            {
                Position = new Position();
                Position.IsOptionTrade = IsOptionTrade;
                if (IsOptionTrade && IsOpen)
                {
                    IsOpen = false;
                }
                cmbAccountSelected = StaticData.Instance.DefaultAccount;
                PutOrCall = "";
            }
            else
            {
                Position.Comment = string.Empty;
                Position.AvgPrice = 0;
                Position.CompleteExecQty = 0;
                Position.PositionString = string.Empty;
            }
            DisplayPositiveQty = 0;
        }

        public void OpenOptionSymbolPopUp(object e)
        {
            // Nothing happens while the symbol is empty. Otherwise the call toggles the popup: it
            // closes an open one, or requests chain data and opens it.
            if (!string.IsNullOrEmpty(Position.Symbol))
            {

                Position.OptionSymbol = Position.Symbol;
                if (IsOpen)
                {
                    IsOpen = false;
                }
                else
                    CheckForSymbolOptionData();
            }

        }

        public void CloseOptionSymbolPopUp()
        {
            IsOpen = false;
            IsDisposeRequired = true;
        }
        private void CheckForSymbolOptionData()
        {
            // Shows the wait indicator, opens the popup and raises the chain data check flag
            // together.
            IsWaitIndicatorVisible = true;
            IsOpen = true;
            IsCheckForOptionChainData = true;
        }

        public void SetOptionContract(Client.MktLibBO.BusinessObjects.OptionChainData OptChainData, Client.MktLibBO.BusinessObjects.OptionSymbolData OptSymbolData)
        {
            // Both arguments are needed. Put/call 'P' maps to "0" and any other value maps to "1".
            if (OptChainData != null && OptSymbolData != null)
            {
                Position.StrikePrice = OptChainData.StrikePrice;
                ExpiryDate = OptChainData.Expiry;
                Position.OptionSymbol = OptChainData.OptionSymbol;
                PutOrCall = OptSymbolData.PutOrCall == 'P' ? "0" : "1";
            }

        }
        public void SymbolLostFocus(object e)
        {
            if (e != null)
            {
                var e1 = e as System.Windows.RoutedEventArgs;
                if (e1 != null)
                {
                    if (!string.IsNullOrEmpty(Position.Symbol))
                    {
                        // Opens the chain only when the symbol changed since focus or the last
                        // edit, the popup is closed, and the event came from a ButtonEdit. An
                        // empty symbol closes an open popup instead.
                        if (Position.Symbol != OldSymbol && !IsOpen && e1.Source is DevExpress.Xpf.Editors.ButtonEdit)
                        {
                            Position.OptionSymbol = Position.Symbol;
                            CheckForSymbolOptionData();
                        }
                    }
                    else if (IsOpen)
                    {
                        IsOpen = false;
                    }
                }
            }
        }
        public void SymbolGotFocus(object e)
        {
            if (e != null && e is System.Windows.RoutedEventArgs)
            {
                if (!string.IsNullOrEmpty(Position.Symbol))
                {
                    // An empty symbol leaves the previous OldSymbol unchanged.
                    OldSymbol = Position.Symbol;
                }
            }
        }
        public void SymbolEditValueChanging(object e)
        {
            if (e != null)
            {
                var e1 = e as DevExpress.Xpf.Editors.EditValueChangingEventArgs;
                if (e1 != null && e1.OldValue != null)
                {
                    // Fires before each edit, so OldSymbol holds the value from before the latest
                    // change.
                    OldSymbol = e1.OldValue.ToString();
                }

            }
        }
        public void OK()
        {
            // Closes the popup without changing any option field.
            IsOpen = false;
        }
        public void ClearOptionsField()
        {
            Position.OptionSymbol = "";
            Position.StrikePrice = 0;
            // Resets the expiry to today with the time removed, matching the initial value of
            // ExpiryDate.
            ExpiryDate = System.DateTime.Now.Date;
            PutOrCall = "";
        }
    }
}
