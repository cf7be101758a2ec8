/*
 * Defines a four-value trend enum and a string-keyed get/set value interface.
 */
namespace Client.MktLibBO.BusinessObjects {
    public enum DataTrend {
        UnChanged = 0,
        Up = 1,
		Down = 2,
        UnDefined = 3,
    };

    public interface IGetSetValue {
        object GetValue(string key);
        void SetValue(string key, object value);
    }
};
