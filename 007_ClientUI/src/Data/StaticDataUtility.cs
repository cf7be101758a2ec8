/*
 * Gathers every route available to the accounts in the account list across four destination types.
 * For each account it asks for equity, option, complex and fractional destinations, passing the
 * account's Booth value along. It then collapses routes that share a Name, so a route reachable
 * through several accounts or types appears once.
 */
using Client.Global.Extensions;
using DynamicData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;

namespace Client.UI.Data
{
    public static class StaticDataUtility
    {
        public static ObservableCollection<ExpandoObject> GetRoutesAssignedToAccounts()
        {
            ObservableCollection<ExpandoObject> routes = new ObservableCollection<ExpandoObject>();

            StaticData.Instance.CmbAccounts.ForEach(x =>
            {
                var account = x.GetValueOrDefault("ID", null).ToString();

                // Booth is read only when an account ID string exists; otherwise an empty booth is
                // passed.
                routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(account, DestinationType.Equity, account != null ? x.GetValue<string>("Booth") : ""));
                routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(account, DestinationType.Option, account != null ? x.GetValue<string>("Booth") : ""));
                routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(account, DestinationType.Complex, account != null ? x.GetValue<string>("Booth") : ""));
                routes.AddRange(StaticData.Instance.GetAccountBasedDestinations(account, DestinationType.Fractional, account != null ? x.GetValue<string>("Booth") : ""));

            });

            // Duplicates are decided by the Name value alone, so routes with the same name but
            // different other fields still collapse into one.
            routes = new ObservableCollection<ExpandoObject>(routes.DistinctBy(x => x.GetValueOrDefault("Name", null)));

            return routes;
        }
    }
}
