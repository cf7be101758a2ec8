using AutoMapper;
using DevExpress.Mvvm.DataAnnotations;
using NLog;
using Client.Communication;
using Client.Communication.Configuration;
using Client.Global;
using Client.Global.Authentication;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.Global.Logging;
using Client.LibBO;
using Client.LibBO.Communication.Classes;
using Client.LibBO.FIX;
using Client.LibBO.Forwarders;
using Client.LibBO.Interfaces;
using Client.LibBO.Legacy;
using Client.LibBO.ReferenceData;
using Client.LibBO.Transactional;
using Client.MktLibBO.Shared.MarketData;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Services.Archive;
using Client.UC.Grid.Configuration.Schemas;
using Client.UC.Grid.Managers;
using Client.UC.Grid.Tree.Models;
using Client.UC.Grid.Utilities;
using Client.UI.Contracts;
using Client.UI.Controls;
using Client.UI.Controls.AdvancedOrderTicket;
using Client.UI.Data;
using Client.UI.Dialogs.Options;
using DevExpress.Mvvm;
using Client.UI.Managers;
using Client.UI.Notifications;
using Client.UI.Notifications.MassCancelation;
using Client.UI.Utilities;
using Client.UI.ViewModels.Configuration;
using Client.UI.ViewModels.Grid;
using Client.UI.ViewModels.Products;
using Client.UI.ViewModels.Watchlists;
using DevExpress.Data.Browsing;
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
using Client.UI.Data.Adapters;
using CefSharp.DevTools.Debugger;
using Client.UI.ViewModels.Products.ProductSearch;
using Client.UI.ViewModels.Watchlists.Schemas;
using ProtoBuf;
using Client.Providers.Legacy;
using System.Windows.Media.Animation;
using System.Diagnostics.Eventing.Reader;
using Client.Services;
using DevExpress.Xpf.Data.Linq;
using DevExpress.Schedule.Export.Internal;
using DevExpress.Charts.Native;
using Client.UI.Data.Messages;
using Client.Providers.Utilities;
using Client.UC.Grid.ContextMenu.Managers;
using Client.UC.Grid.ContextMenu.Interfaces;
using Client.UC.Grid.ContextMenu.ViewModels;
using DevExpress.Xpf.Grid.HitINFO;
using Client.UI.ViewModels.News;
using Client.UI.Views.Alert;
using AutoMapper.Execution;
using Client.LibBO.Communication;
using System.Windows.Media.Media3D;



namespace Client.UI.ViewModels.Complex
{
    /// <summary>
    /// One grid of audit rows for a single part of a complex order: the package or one leg. Rows
    /// are pushed into Data by ComplexAuditTrailViewModel.
    /// </summary>
    [POCOViewModel]
    public class ComplexAuditTrailItemViewModel : OrderAuditTrailViewModel
    {
        private readonly NLog.ILogger _logger = LogManager.GetLogger("ClientUILogger");
        public virtual bool ShowHeader { get; set; } = true;
        public virtual bool ShowDetails { get; set; } = true;
        /// <summary>
        /// Key in the parent's ComplexLegsVM: "0" for the package, the leg's LegRefID for a leg.
        /// </summary>
        public string ItemID { get; set; }

        public ComplexAuditTrailItemViewModel() 
        {
            Init();
        }
        /// <summary>
        /// The entity type only selects the log line here; every other type is logged nothing but
        /// still initialised.
        /// </summary>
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
        /// Left empty so the base class does not load data from a parent; the owning audit trail
        /// view model fills this item.
        /// </summary>
        protected override void OnParentViewModelChanged()
        {
        }

        /// <summary>
        /// Left empty so a parameter change does not start a subscription of its own; rows arrive
        /// from the owner.
        /// </summary>
        protected override void OnParameterChanged()
        {
        }
    }
}
