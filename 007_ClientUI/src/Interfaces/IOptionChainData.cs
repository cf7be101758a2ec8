/*
 * Contract for a view that shows option chain data for a symbol and receives the chosen contract
 * through SetOptionContract.
 */
using Client.MktLibBO.BusinessObjects;

namespace Client.UI.Interfaces
{
    public interface IOptionChainData
    {
        public string SymbolForChainData { get;}
        /// <summary>
        /// The settable flags hold the open, flyout, chain, wait indicator, data check, dispose,
        /// popup fill and close-after-selection states, which implementers share with their
        /// callers.
        /// </summary>
        public bool IsOpen { get; set; }
        public bool IsFlyoutClosed { get; set; }
        public bool IsShowOptionsChain { get; set; }
        public bool IsWaitIndicatorVisible { get; set; }
        public bool IsCheckForOptionChainData { get; set; }
        public bool IsDisposeRequired { get; set; }
        void SetOptionContract(OptionChainData OptChainData, OptionSymbolData OptSymbolData);
        public bool PopupDataFilled { get; set; }
        public bool CloseAfterSelection { get; set; }
    }
}
