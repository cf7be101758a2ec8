/*
 * Holds one account's currency, cash, margin and net-limit figures as bindable properties. Every
 * property except SeekInfo goes through SetValue and raises PropertyChanged under its own name, so
 * views bound to it refresh. SeekInfo is a plain auto-property.
 */
namespace Client.LibBO.Transactional
{
    public class NetLimitSummary : DevExpress.Mvvm.BindableBase
    {
        private string currency;
        public string Currency
        {
            get { return currency; }
            set { SetValue(ref currency, value, nameof(Currency)); }
        }

        private string iD;
        public string ID
        {
            get { return iD; }
            set { SetValue(ref iD, value, nameof(ID)); }
        }

        private string boothID;
        public string BoothID
        {
            get { return boothID; }
            set { SetValue(ref boothID, value, nameof(BoothID)); }
        }

        private string account;
        public string Account
        {
            get { return account; }
            set { SetValue(ref account, value, nameof(Account)); }
        }

        private string clientID;
        public string ClientID
        {
            get { return clientID; }
            set { SetValue(ref clientID, value, nameof(ClientID)); }
        }

        /// <summary>
        /// An auto-property, so assigning it raises no PropertyChanged, and a view bound to
        /// SeekInfo will not refresh on change.
        /// </summary>
        public long SeekInfo { get; set; }


        /// <summary>
        /// Cash and Margin are decimal while NetLimit and NetUsedLimit are double. Arithmetic that
        /// mixes them needs an explicit cast, because C# converts neither type to the other
        /// implicitly.
        /// </summary>
        private decimal cash;
        public decimal Cash
        {
            get { return cash; }
            set { SetValue(ref cash, value, nameof(Cash)); }
        }

        private decimal margin;
        public decimal Margin
        {
            get { return margin; }
            set { SetValue(ref margin, value, nameof(Margin)); }
        }

        private string originatingUserDesc;
        public string OriginatingUserDesc
        {
            get { return originatingUserDesc; }
            set { SetValue(ref originatingUserDesc, value, nameof(OriginatingUserDesc)); }
        }

        private string firmcode;
        public string Firmcode
        {
            get { return firmcode; }
            set { SetValue(ref firmcode, value, nameof(Firmcode)); }
        }

        private string customerCode;

        public string CustomerCode
        {
            get { return customerCode; }
            set { SetValue(ref customerCode, value, nameof(CustomerCode)); }
        }

        private double netLimit;

        /// <summary>
        /// Not derived from the other fields, and no remaining headroom is computed here. A limit
        /// of 1000 with 250 used would leave 750, but a consumer must subtract that itself.
        /// </summary>
        public double NetLimit
        {
            get { return netLimit; }
            set { SetValue(ref netLimit, value, nameof(NetLimit)); }
        }

        private double netUsedLimit;

        public double NetUsedLimit
        {
            get { return netUsedLimit; }
            set { SetValue(ref netUsedLimit, value, nameof(NetUsedLimit)); }
        }

    }
}
