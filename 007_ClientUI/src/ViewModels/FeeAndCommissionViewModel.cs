/*
 * Loads fee and commission rows for every account in StaticData's account list on a worker thread
 * by blocking on the provider task. It then fills each row's FirmID from that account's "Booth"
 * entry, publishes the list as Data and hides the loader. If the provider call fails, the grid
 * gets an empty collection. A left double-click on a data row asks ActionManager to run
 * "OpenPlanDetails" with that row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Services;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using DynamicData.Binding;
using NLog;
using Newtonsoft.Json;
using Client.UI.Views;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// The FeeAndCommission class
    /// </summary>
    [POCOViewModel]
    public class FeeAndCommissionViewModel
    {
        #region Properties
        
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        public virtual bool IsShowLoader { get; set; } = true;

        /// <summary>
        /// Data
        /// </summary>
        public virtual ObservableCollection<FeeAndCommissionModel> Data { get; set; }

        #endregion

        #region Constructor

        public void Onload()
        {
            // The work runs off the calling thread because GetFeeAndCommissionData blocks on
            // Result; Data and IsShowLoader are assigned from that worker thread.
            Task.Run(() =>
            {
                GetFeeAndCommissionData();
            });
        }

        public void GetFeeAndCommissionData()
        {
            try
            {
                var accountsList = GetAccountsNameList();

                // Blocking on Result wraps provider failures in AggregateException, which the
                // catch below logs one inner exception at a time.
                var result = Helper.GetFeeAndCommissionFromProvider<Task<List<FeeAndCommissionModel>>>(accountsList).Result;

                // The loader is hidden before the null check, so a null result hides it and leaves
                // Data unchanged.
                IsShowLoader = false;
                
                if (result != null)
                {
                    // Update the FirmID to actual
                    result = UpdateFirmIDAgainstAccount(result);

                    Data = new ObservableCollection<FeeAndCommissionModel>(result);
                }
            }
            catch (AggregateException ae)
            {
                IsShowLoader = false;
                // A failed load shows an empty grid rather than a missing collection.
                Data = new ObservableCollection<FeeAndCommissionModel>();
                _logger.Error("{Class} :{Method}, Catch: Aggregate exception in GetFeeAndCommission", nameof(FeeAndCommissionViewModel), nameof(GetFeeAndCommissionData));
                foreach (var ex in ae.InnerExceptions)
                {
                    _logger.Error(ex, ex.Message);
                }
            }
        }

        public List<string> GetAccountsNameList()
        {
            var accountsData = StaticData.Instance.CmbAccounts;
            var accountsList = new List<string>();

            foreach (var account in accountsData)
            {
                // The list holds each account's Value (its key in CmbAccounts), in StaticData's order.
                accountsList.Add(account.GetValue<string>("Value"));
            }

            return accountsList;
        }

        public void RowDoubleClick(RowDoubleClickEventArgs e)
        {
            // Ignores buttons other than the left one, and hits whose row handle does not resolve
            // to a FeeAndCommissionModel.
            if (e.ChangedButton != MouseButton.Left || e.Source.DataControl.GetRow(e.HitInfo.RowHandle) is not FeeAndCommissionModel)
            {
                return;
            }

            _logger.Info("{Class} : {Method}, Double Clicked on datgrid", nameof(FeeAndCommissionViewModel), nameof(RowDoubleClick));

            // The action gets a "PlanDetails" label followed by the clicked row object.
            CommandInfo? commandArgs = new CommandInfo()
            {
                Command = "OpenPlanDetails",
                Args = new[] { "PlanDetails", e.Source.DataControl.GetRow(e.HitInfo.RowHandle) }
            };

            _logger.Info("{Class} : {Method}, Double Click Action: {Command}", nameof(FeeAndCommissionViewModel), nameof(RowDoubleClick), commandArgs.Command);

            ActionManager.Instance.PerformAction(commandArgs);
        }

        public List<FeeAndCommissionModel> UpdateFirmIDAgainstAccount(List<FeeAndCommissionModel> feeAndCommissionList)
        {
            // The rows are changed in place, and the same list is returned. An account without a
            // "Booth" entry gets an empty FirmID.
            foreach (var feeAndCommission in feeAndCommissionList)
            {
                // Update the FirmID from the Accounts using GetValueOrDefault
                feeAndCommission.FirmID = StaticData.Instance.CmbAccounts[feeAndCommission.Account].GetValueOrDefault("Booth", "");
            }
            return feeAndCommissionList;
        }
        #endregion
    }

}
