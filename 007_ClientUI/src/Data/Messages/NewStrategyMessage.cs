using Client.MktLibBO.BusinessObjects;

namespace Client.UI.Data.Messages
{
    /// <summary>
    /// Asks the complex ticket to build a strategy from the given contracts, in leg order.
    /// </summary>
    public class NewStrategyMessage : EventArgs
    {
        public NewStrategyMessage(OptionStrategyType optionStrategyType, List<OptionSymbolData> optionContractsList)
        {
            OptionStrategyType = optionStrategyType;
            OptionContractsList = optionContractsList;
        }

        public OptionStrategyType OptionStrategyType { get; }
        public List<OptionSymbolData> OptionContractsList { get; }
    }
}
