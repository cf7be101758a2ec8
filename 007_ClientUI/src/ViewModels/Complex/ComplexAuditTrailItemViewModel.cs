/*
 * Represents one section of a complex order's audit trail: either the package itself or a single
 * option or stock leg. The entity-type constructor records which kind of section it is and logs
 * it, and both constructors then run the base Init. The parent and parameter hooks are both empty,
 * so an item fetches nothing by itself. ComplexAuditTrailViewModel creates each item, sets its
 * ItemID and ShowHeader, and appends rows to its Data.
 */
using AutoMapper;
using DevExpress.Mvvm.DataAnnotations;
using NLog;
using Client.Communication;
using Client.Global;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.LibBO;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Controls;
using Client.UI.Data;
using DevExpress.Mvvm;
using Client.UI.Managers;
using Client.UI.Utilities;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DynamicData;
using DynamicData.Binding;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using ProtoBuf;
using System.Windows.Media.Animation;
using System.Diagnostics.Eventing.Reader;
using Client.Services;
using Client.Providers.Utilities;
using AutoMapper.Execution;
using System.Windows.Media.Media3D;



namespace Client.UI.ViewModels.Complex
{
    [POCOViewModel]
    public class ComplexAuditTrailItemViewModel : OrderAuditTrailViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual bool ShowHeader { get; set; } = true;
        public virtual bool ShowDetails { get; set; } = true;
        /// <summary>
        /// Key in ComplexAuditTrailViewModel.ComplexLegsVM: the leg's LegRefID, or "0" for the
        /// package section.
        /// </summary>
        public string ItemID { get; set; }

        public ComplexAuditTrailItemViewModel() 
        {
            Init();
        }
        public ComplexAuditTrailItemViewModel(ENEntityType entityType)
        {
            EntityType = entityType;
            if (entityType == ENEntityType.Complex)
            {
                _logger.Info("{Class} : {Method}, Loading Complex Order Details.", nameof(ComplexAuditTrailItemViewModel), nameof(ComplexAuditTrailItemViewModel));
            }
            else if (entityType == ENEntityType.OptionLeg)
            {
                _logger.Info("{Class} : {Method}, Loading Complex Option Leg Details.", nameof(ComplexAuditTrailItemViewModel), nameof(ComplexAuditTrailItemViewModel));
            }
            else if (entityType == ENEntityType.StockLeg) 
            {
                _logger.Info("{Class} : {Method}, Loading Complex Stock Leg Details.", nameof(ComplexAuditTrailItemViewModel), nameof(ComplexAuditTrailItemViewModel));
            }
            Init();
        }

        /// <summary>
        /// Empty, so assigning a parent starts nothing here; the owning view model pushes rows in
        /// directly.
        /// </summary>
        protected override void OnParentViewModelChanged()
        {
        }

        /// <summary>
        /// Likewise empty: an item never subscribes to a query of its own, and its rows come only
        /// through the owner's AddItem.
        /// </summary>
        protected override void OnParameterChanged()
        {
        }
    }
}
