/*
 * Turns option-chain grid commands into ticket population, and saves and restores the window's
 * settings. PerformAction checks order-creation permission, clears earlier ticket data, unpacks
 * the command arguments and derives "Put" or "Call" from the column name. It then passes the row
 * to AddLegToComplex or PopulateOptionTicket, which call CreateTicketData and, on success, open
 * the ticket tabs with a tab index and TicketOperation. GetState and SetState carry the ranges,
 * sort criteria and ticket tab through an ExpandoObject as strings, and SetState holds
 * _loadingFromPersistence true while it applies them.
 */
using Client.Global.CustomCollections;
using Client.Global.Extensions; 
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.ViewModels.Complex;
using DevExpress.Mvvm.CodeGenerators;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Principal;

using Client.UI.Utilities;

namespace Client.UI.ViewModels
{
    public partial class OptionsMarketWatchViewModel : StateAwareViewModel , ISupportTicketPopulate
    {
        #region Commands
        /// <summary>
        /// Arguments come in two layouts: four arguments give side/open-close, row and column name;
        /// three give row and column name, leaving the side empty. The last argument is not read
        /// here.
        /// </summary>
        [GenerateCommand]
        public void PerformAction(CommandInfo commandInfo)
        {
            // The permission check comes before ResetForTicketPopulate, so a refused click leaves
            // the current ticket data in place.
            if (!PackageManager.Instance.WindowPermissionIsEnable("OptionsMarketWatchWindow", nameof(Constants.IsOrderCreationAllowed)))
            {
                return;
            }
            ResetForTicketPopulate();
            string sideOpenClose=string.Empty;
            string expandedName = string.Empty;
            string putOrCall = string.Empty;
            object currentRowData = null;
            if (commandInfo != null)
            {
                if(commandInfo.Args.Length == 4)
                {
                    sideOpenClose = commandInfo.Args[0] as string;
                    currentRowData = commandInfo.Args[1];
                    expandedName = commandInfo.Args[2] as string;
                }
                else if(commandInfo.Args.Length == 3)
                {
                    currentRowData = commandInfo.Args[0];
                    expandedName = commandInfo.Args[1] as string;
                }
                // The column name picks the option type, so "Put…" gives "Put" and "Call…" gives
                // "Call". Any other name, including the empty default when the argument count is
                // neither 3 nor 4, returns without dispatching, though the ticket data is already
                // reset.
                if (expandedName != null && expandedName.StartsWith("Put"))
                {
                    putOrCall = "Put";
                }
                else if (expandedName != null && expandedName.StartsWith("Call"))
                {
                    putOrCall = "Call";
                }
                else
                {
                    return;
                }
                // Unrecognised command names fall through and do nothing.
                switch (commandInfo.Command)
                {
                    case "AddLegToComplex":
                        AddLegToComplex(currentRowData, putOrCall, sideOpenClose);
                        break;
                    case "PopulateOptionTicket":
                        PopulateOptionTicket(currentRowData, putOrCall);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Public Methods
        public void AddLegToComplex(object currentRowData, string putOrCall, string sideOpenClose)
        {
            // Only OptionMktData rows can be rejected as at-the-money; any other row type skips
            // that check and goes on to ticket creation.
            OptionMktData currentQuote = currentRowData as OptionMktData;
            //To avoid duplicate leg based on ATM option we need to Return.
            if (currentQuote != null && currentQuote.OptionChainData.IsATM)
                return;
            // The log entry is written before the window permission check, so it also records
            // attempts that are then refused.
            _logger.Info("{Class} : {Method}, Added {PutOrCall} Leg To Complex Ticket.",
            nameof(OptionsMarketWatchViewModel), "AddLegToComplex", putOrCall);
            if (!PackageManager.Instance.CheckIsWindowAllowed("ComplexTicketWindow"))
            {
                return;
            }

            // Tab 0 is the complex ticket, while PopulateOptionTicket uses tab 1; tabs and
            // operation change only when CreateTicketData reports success.
            this.IsPopulateTicket = CreateTicketData(currentRowData, putOrCall, sideOpenClose);
            if (IsPopulateTicket)
            {
                SelectedTicketTabIndex = 0;
                IsShowTicketTabs = true;
                TicketOperation = ENTicketOperations.AddOptionLeg;
            }
        }

        public void PopulateOptionTicket(object currentRowData, string putOrCall)
        {
            if (!PackageManager.Instance.CheckIsWindowAllowed("OptionTicketWindow"))
            {
                return;
            }
            _logger.Info("{Class} : {Method}, Populate Option Ticket for {PutOrCall}.",
            nameof(OptionsMarketWatchViewModel), "PopulateOptionTicket", putOrCall);
            // A null side is passed because a single option ticket needs no side or open/close
            // preset.
            this.IsPopulateTicket = CreateTicketData(currentRowData, putOrCall, null);
            if (IsPopulateTicket)
            {
                SelectedTicketTabIndex = 1;
                IsShowTicketTabs = true;
                TicketOperation = ENTicketOperations.PopulateOptionContract;
            }
        }

        /// <summary>
        /// Counts legs per expiry tab. Example: three legs, two expiring on one date and one on
        /// another, give those tabs 2 and 1, and other tabs stay at 0 after the reset. Legs whose
        /// expiry has no tab are ignored. An empty leg list returns before the reset.
        /// </summary>
        private void SetLegCountForExpiryTabs()
        {
            if (ComplexOrderQuickEntryViewModel?.OptionQuotesData.Count == 0)
            {
                return;
            }
            DayTabItems.ForEach(x => x.NumberOfLegsPopulated = 0);
            ComplexOrderQuickEntryViewModel?.OptionQuotesData.GroupBy(x => x.LegInfo.ExpiryDate).ForEach(c =>
            {
                var expiryCalendarInfo = DayTabItems.FirstOrDefault(d => d.Expiry == c.Key);
                if (expiryCalendarInfo != null)
                    expiryCalendarInfo.NumberOfLegsPopulated = c.Count();
            });
        }
        #endregion

        #region Persistence

        public override ExpandoObject GetState()
        {
            dynamic state =  base.GetState();
            if (this.QuoteInfo != null)
            {
                state.Symbol = (this.QuoteInfo as L1Quote).Symbol;
            }
            // A null range is stored as null and a non-negative one as text, so 3 becomes "3". A
            // negative range keeps whatever value base.GetState already put there.
            state.ExpiryRange = this.ExpiryRange.HasValue ? (this.ExpiryRange >= 0 ? this.ExpiryRange.ToString() : state.ExpiryRange) : null;
            state.StrikePriceRange = this.StrikePriceRange.HasValue ? (this.StrikePriceRange >= 0 ? this.StrikePriceRange.ToString() : state.StrikePriceRange) : null;
            if (!string.IsNullOrEmpty(this.CmbSortCriteria))
            {
                state.SortCriteria = this.CmbSortCriteria;
            }
            state.IsShowTicketTabs = this.IsShowTicketTabs;
            // The tab index is saved only while the tabs are shown; SetState reads it only under
            // the same condition.
            if (this.IsShowTicketTabs)
            {
                state.SelectedTicketTabIndex = this.SelectedTicketTabIndex.ToString();
            }
            return state;
        }

        public override void SetState(ExpandoObject state)
        {
            _loadingFromPersistence = true;
            base.SetState(state);
            // A "MonthRange" entry takes precedence over "ExpiryRange" when both exist.
            string selectionIndex = state.GetValueOrDefault<string>("MonthRange") ?? state.GetValueOrDefault<string>("ExpiryRange");  

            // A missing key clears the range. Text that is empty, not a number or negative (such
            // as "-1") leaves the current value unchanged.
            if (selectionIndex == null) { this.ExpiryRange = null; }
            int selIndex;
            if (!String.IsNullOrEmpty(selectionIndex) && Int32.TryParse(selectionIndex, out selIndex) && selIndex >= 0)
            {
                this.ExpiryRange = selIndex;
            }

            string selectioIndex = state.GetValueOrDefault<string>("StrikePriceRange"); 
            if (selectioIndex == null) { this.StrikePriceRange = null; }
            int selIdx;
            if (!String.IsNullOrEmpty(selectioIndex) && Int32.TryParse(selectioIndex, out selIdx) && selIdx >= 0)
            {
                this.StrikePriceRange = selIdx;
            }
            this.CmbSortCriteria = state.GetValueOrDefault<string>("SortCriteria"); 
            // Sorting is ascending unless the criteria equal StrikePxDesc, so a missing entry
            // gives ascending order.
            this.IsStrikePxAsc = this.CmbSortCriteria != Constants.StrikePxDesc;

            this.IsShowTicketTabs = state.GetValueOrDefault<bool>("IsShowTicketTabs"); 
            if (this.IsShowTicketTabs)
            {
                string tabIndex = state.GetValueOrDefault<string>("SelectedTicketTabIndex"); 
                int newValue;
                if (!string.IsNullOrEmpty(tabIndex))
                {
                    if (int.TryParse(tabIndex, out newValue) && newValue >= 0)
                    {
                        // The parsed index goes through SetSelectedTicketTabIndex rather than
                        // being assigned directly.
                        SelectedTicketTabIndex = SetSelectedTicketTabIndex(newValue);
                    }
                }
            }
            if (QuoteInfo != null)
            {
                // The symbol is restored only onto an existing QuoteInfo; no quote object is
                // created here.
                this.QuoteInfo.Symbol = (string)state.GetValueOrDefault<string>("Symbol", ""); 
            }
            _loadingFromPersistence = false;
        }

        /// <summary>
        /// Returns false only when an active strategy refuses to deactivate. DeActivateStrategy
        /// listeners are told only after a successful deactivation, and true is returned when there
        /// is no helper or no active strategy.
        /// </summary>
        private bool RemoveExistingStrategy()
        {
            if (OptionStrategyHelper != null && OptionStrategyHelper.ActiveStrategy.HasValue)
            {
                if (!OptionStrategyHelper.DeActivateStrategy(true))
                {
                    return false;
                }
                DeActivateStrategy?.Invoke(this, new EventArgs());
            }
            return true;
        }
        #endregion

    }

}
