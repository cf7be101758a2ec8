/*
 * Exposes the options market watch's commands as lazily built properties, each caching a
 * DevExpress command that forwards to a handler method of this class. Also defines a comparer that
 * orders (decimal, OptionChainData) pairs by their decimal alone.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using Client.UI.Interfaces;

#endregion Using Directives

namespace Client.UI.ViewModels
{
    public partial class OptionsMarketWatchViewModel : StateAwareViewModel, ISupportParentViewModel, IDisposable, ISupportTicketPopulate
    {
        #region Public Properties

        #region Commands

        /// <summary>
        /// The first read creates and stores the command, so every later binding gets that same
        /// instance.
        /// </summary>
        public DelegateCommand CloseMonthSelectorPopUpCommand =>
            closeMonthSelectorPopUpCommand ?? (closeMonthSelectorPopUpCommand = new DelegateCommand(CloseMonthSelectorPopUp));

        /// <summary>
        /// <see cref="DetachTicketCommand" />
        /// </summary>
        public DelegateCommand DetachTicketCommand =>
            detachTicketCommand ?? (detachTicketCommand = new DelegateCommand(DetachTicket));

        /// <summary>
        /// <see cref="PerformActionCommand" />
        /// </summary>
        public DelegateCommand<CommandInfo> PerformActionCommand =>
            performActionCommand ?? (performActionCommand = new DelegateCommand<CommandInfo>(PerformAction));

        /// <summary>
        /// <see cref="CreateStrategyCommand" />
        /// </summary>
        public DelegateCommand<OptionStrategyType> CreateStrategyCommand =>
            createStrategyCommand ?? (createStrategyCommand = new DelegateCommand<OptionStrategyType>(CreateStrategy));

        #endregion Commands

        #endregion Public Properties
    }

    #region Helper Classes

    /// <summary>
    /// Ties on the decimal give 0 whatever the OptionChainData, so collections using this comparer
    /// treat such pairs as equal.
    /// </summary>
    public class MarketValueComparer : IComparer<(decimal, OptionChainData)>
    {
        public int Compare((decimal, OptionChainData) x, (decimal, OptionChainData) y)
        {
            // For example, (2.0, a) against (3.5, b) returns -1, and (1.5, a) against (1.5, b)
            // returns 0.
            return decimal.Compare(x.Item1, y.Item1);
        }
    }

    #endregion Helper Classes
}
