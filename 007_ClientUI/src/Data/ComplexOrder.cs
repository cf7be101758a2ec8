using Client.MktLibBO.BusinessObjects;
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    /// <summary>
    /// A row of the complex ticket: the leg and the live quote of its contract.
    /// </summary>
    public class ComplexOrder : BindableBase
    {
        public ComplexLegData LegInfo { get => GetValue<ComplexLegData>(); set => SetValue(value); }
        public L1QuoteData OptionL1Data { get => GetValue<L1QuoteData>(); set => SetValue(value); }
    }
}
