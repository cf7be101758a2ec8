using Client.UI.Data;

namespace Client.UC
{
    /// <summary>
    /// Checks before a hot button touches a working order.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Empty when an order in this status can still be modified, otherwise the message to show.
        /// </summary>
        public static string CheckOrderStatus(string statusDesc)
        {
            switch (statusDesc)
            {
                case OrderStatus.FILLED:
                case OrderStatus.CAND:
                case OrderStatus.MANUALCAND:
                case OrderStatus.REJECT:
                case "Expired":
                    return $"The order is {statusDesc} and cannot be modified.";
                default:
                    return string.Empty;
            }
        }
    }
}
