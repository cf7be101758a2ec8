/*
 * Bindable record of a price, size, time, maker, rank, book flag and bid-or-ask character, with no
 * logic of its own. Each property is kept in BindableBase storage, so setting it notifies bound
 * views.
 */
using System;
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    public class L2Quote : BindableBase
    {
        /// <summary>
        /// Every property keeps its type's default until assigned: null strings, zero numbers,
        /// false and the null character.
        /// </summary>
        public L2Quote()
        {
           
        }

        public string MapKey
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public double Price
        {
            get { return GetValue<double>(); }
            set { SetValue(value); }
        }

        public long Size
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        public TimeSpan Time
        {
            get { return GetValue<TimeSpan>(); }
            set { SetValue(value); }
        }

        public string Maker
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public int Rank
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public bool IsBook
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public char BidOrAsk
        {
            get { return GetValue<char>(); }
            set { SetValue(value); }
        }
    }
}
