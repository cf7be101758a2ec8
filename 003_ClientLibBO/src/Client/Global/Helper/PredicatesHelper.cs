/*
 * Holds shared order filters as static delegates, built once in the static constructor. An order
 * counts as open when its StatusDesc is outside CompleteStates, side filters match one Side code
 * each, and cancel filters match one exact StatusDesc each.
 */
using System;
using System.Collections.Generic;
using Client.LibBO.Transactional;

namespace Client.Global.Helper
{
    public static class PredicatesHelper
    {
        public static Func<Order, bool> OpenOrderPredicate { get; private set; }
        public static Func<Order, bool> BuyOrderPredicate { get; private set; }
        public static Func<Order, bool> SellOrderPredicate { get; private set; }
        public static Func<Order, bool> ShortOrderPredicate { get; private set; }
        /// <summary>
        /// Matching is exact and case-sensitive, so "filled" counts as open, and a null StatusDesc
        /// is also treated as open. OpenOrderPredicate reads this set on every call, so later
        /// changes to it apply at once.
        /// </summary>
        public static HashSet<string> CompleteStates { get; private set; } = new HashSet<string>() { "Filled", "Cancelled", "Rejected", "Expired", "Manual Cxl", "Pending Cxl" };
        public static Func<Order, bool> CancelOrderPredicate { get; private set; }
        public static Func<Order, bool> ManualCancelOrderPredicate { get; private set; }

        static PredicatesHelper()
        {
            OpenOrderPredicate = x => !CompleteStates.Contains(x.StatusDesc);
            BuyOrderPredicate = x => x.Side == '1'.ToString();
            SellOrderPredicate = x => x.Side == '2'.ToString();
            ShortOrderPredicate = x => x.Side == '5'.ToString();
            CancelOrderPredicate = x => x.StatusDesc == "Cancelled";
            ManualCancelOrderPredicate = x => x.StatusDesc == "Manual Cxl";
        }
    }
}
