/*
 * Pairs a current and an updated value of one type, each raising PropertyChanged through
 * BindableBase when set.
 */
using DevExpress.Mvvm;

namespace Client.MktLibBO.BusinessObjects
{
    public class CurrentAndUpdated<T> : BindableBase
    {
        public T Current
        {
            get => GetValue<T>();
            set => SetValue(value);
        }

        public T Update
        {
            get => GetValue<T>();
            set => SetValue(value);
        }
    }
}
