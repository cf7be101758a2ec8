using Client.Communication.DTOs;
using Client.LibBO.DTOs;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.UI.Managers;
using Client.UI.ViewModels;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using Client.UI.Data;
using DynamicData;

namespace Client.UI.Tests;

// Blotters, audit trails and positions: the query each window's view model sets as its Parameter, through the
// provider it names, to the rows the window's grid is bound to. The view models themselves need WPF.
[Collection("NetMQ")]
public class BlotterTests(UIServers servers) : IClassFixture<UIServers>
{
    private static IObservableCache<T, string> Rows<T>(QueryRequest request) =>
        GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(request.Provider).GetData<IObservableCache<T, string>>(request.QueryObject);

    private string QueryOf(string queryKey) => servers.Queries.Last(query => query.QueryKey == queryKey).Query;

    [Fact]
    public void Order_and_locate_lists_ask_for_the_traders_accounts_and_the_unknown_account_blotter_for_the_others()
    {
        // As TabsViewModel builds them for the equity and option blotters, StockLocateViewModel for its two lists, and
        // the unknown-account blotter with the BlotterWindowViewModel's parameter.
        var orders = Rows<Order>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Orders));
        var options = Rows<Order>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.OpenOrdersOptionTrade));
        var executions = Rows<Execution>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Executions));
        var locates = Rows<LocateDetails>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.Locates));
        var summary = Rows<LocateSummary>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.LocateSummary));
        Rows<Order>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.UnknownAccountAllOrders, false, $"((NOT(ACCOUNT IN ('{UIServers.Account}')) AND BOOTHID = '{UIServers.Booth}' ))", "", "unknown"));

        Client.Tests.Peers.Eventually(() => orders.Lookup("o-ACC12").HasValue && options.Lookup("o-ACC12").HasValue && executions.Lookup("e-ACC12").HasValue
            && locates.Lookup("l-ACC12").HasValue && summary.Items.Any(row => row.ID == "s-ACC12") && servers.Queries.Any(query => query.QueryKey == "unknown"));
        Assert.StartsWith("SELECT * FROM \"Orders\".\"ORDER\" WHERE IsOptionTrade=TRUE AND ( StatusDesc NOT IN (", QueryOf("trader12_BTH12_OpenOrdersOptionTrade"));
        Assert.Equal("SELECT * FROM \"Orders\".\"ORDER\" WHERE IsOptionTrade='false' AND ((NOT(ACCOUNT IN ('ACC12')) AND BOOTHID = 'BTH12' ))", QueryOf("unknown"));
    }

    [Fact]
    public void Audit_trails_follow_the_order_in_version_order_and_position_trails_the_traders_accounts()
    {
        // As OrderAuditTrailViewModel and ComplexAuditTrailViewModel build them for order 77, and PositionAuditTrailViewModel.
        var trail = Rows<AuditTrail>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.AuditTrail, false, "(QOrderID = 77 ) AND (BoothID = 'BTH12')", "VersionMaj ASC", "AuditTrail_BTH12_77"));
        var complex = Rows<AuditTrail>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.ComplexAuditTrail, false, "(QOrderID = 78 ) AND (BoothID = 'BTH12')", "VersionMaj ASC", "ComplexAuditTrail_BTH12_78"));
        var positionTrails = Rows<PositionTrail>(QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PositionTrails));

        Client.Tests.Peers.Eventually(() => trail.Lookup("a-77").HasValue && complex.Lookup("a-78").HasValue && positionTrails.Lookup("t-ACC12").HasValue);
        Assert.Equal("SELECT * FROM \"AuditTrail\".AUDITTRAIL WHERE (QOrderID = 77 ) AND (BoothID = 'BTH12') Order By VersionMaj ASC", QueryOf("AuditTrail_BTH12_77"));
        Assert.StartsWith("SELECT * FROM \"AuditTrail\".AUDITTRAIL WHERE (IsOptionTrade=TRUE OR IsComplexTrade=TRUE) AND (QOrderID = 78 )", QueryOf("ComplexAuditTrail_BTH12_78"));
    }

    [Fact]
    public void Position_window_gets_each_position_with_its_quote_and_locate_summary()
    {
        // As PositionViewModel subscribes: the provider of the outer request, with the positions query inside it.
        var request = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.EquityPositions);
        var positions = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(request.Provider)
            .GetData<IObservableCache<PositionWithMKTDataObject, string>>(request.QueryObject.InnerQuery.QueryObject);

        Client.Tests.Peers.Eventually(() => positions.Items.Any(row => row is { Position.ID: "BTH12-ORCL-ACC12", Locate.ID: "s-ACC12", L1Data.Bid: 1.5 }));
    }

    [Fact]
    public void Position_is_added_from_its_window_and_deleted_from_the_portfolio_summary()
    {
        var trader = new Trader();
        var window = ViewModelSource.Create(() => new ModifyPositionViewModel { IsConfirmationMessageboxAllowed = true });
        ((ISupportServices)window).ServiceContainer.RegisterService(trader);
        window.Position = new Position { Symbol = "ORCL", Account = UIServers.Account, AvgPrice = 12.5m, PositionString = "SHORT" };
        window.DisplayPositiveQty = 300;

        window.AddPosition();

        var added = ((RequestData<PositionDTO>)servers.Queries.Last(query => query.Cache == "Positions").Data).Value.Single();
        Assert.Equal((-300m, UIServers.Booth, "Account 12", (int)PositionOperation.Add, "trader12"), (added.CompleteExecQty, added.BoothID, added.ClientID, added.PositionOperation, added.OriginatingUserDesc));
        Assert.True(trader.Closed);

        // As PortfolioSummaryViewModel's context menu sends it for the focused row.
        var row = new PositionWithMKTDataObject(new Position { ID = "BTH12-ORCL-ACC12", Symbol = "ORCL", Account = UIServers.Account, CompleteExecQty = -300, AvgPrice = 12.5m }, null, null);
        ActionManager.Instance.PerformAction(new CommandInfo { Command = "DeleteEquityPosition", Args = new object[] { "DeletePosition", row, "_Delete", true, trader, null, true, false } });

        var deleted = servers.Queries.Last(query => query.Cache == "Positions");
        Assert.Equal(("BTH12-ORCL-ACC12", (int)PackageRequestType.PositionDeletion, (int)PositionOperation.Delete),
            (deleted.Key, deleted.RequestType, ((RequestData<PositionDTO>)deleted.Data).Value.Single().PositionOperation));
        Assert.StartsWith("Are you sure you want to delete following position ?", trader.Shown.Last());
    }

    // The option blotter's menu: modify is offered for one selected order that is not an even complex package; the
    // ticket items are hidden for any other caller or argument shape.
    [Fact]
    public void Option_blotter_menu_offers_modify_for_one_order_that_is_not_an_even_package()
    {
        var validator = ConditionsValidator.Instance;
        object[] Args(string action, object count, Order order) => new object[] { null, nameof(WindowSourceType.OptionsOrderBlotter), action, count, order };
        var even = new Order { IsComplexTrade = true, Side = "5", Price = 0 };

        Assert.True(validator.BarItemEnable(Args("ReplaceOrder", 1, new Order { IsComplexTrade = true, Side = "1", Price = 1.2 })));
        Assert.False(validator.BarItemEnable(Args("ReplaceOrder", 1, even)));
        Assert.False(validator.BarItemEnable(Args("ReplaceOrder", 2, new Order())));
        Assert.False(validator.BarItemEnable(Args("CancelOrder", 1, new Order())));
        Assert.False(validator.BarItemVisibility(new object[] { null, "OrderBlotter", "PopulateOptionOrComplexTicketWindow", new Order { IsOptionTrade = true } }));
    }

    // The fee window asks the fee server for the plans of the trader's accounts and shows each with its account's firm
    // (its view model is made with new: the POCO proxy would load the WPF types of its row click).
    [Fact]
    public void Fee_window_shows_the_plan_of_the_traders_account_with_its_firm()
    {
        var window = new FeeAndCommissionViewModel();

        window.GetFeeAndCommissionData();

        var fee = Assert.Single(window.Data);
        Assert.Equal((UIServers.Account, "Plan-ACC12", UIServers.Booth), (fee.Account, fee.Plan, fee.FirmID));
    }

    // As the position window's symbol box searches (the tickets, Level II and the locate window search the same way).
    [Fact]
    public void Symbol_search_ends_with_the_matches_of_the_last_text_typed_while_a_search_ran()
    {
        var window = ViewModelSource.Create(() => new ModifyPositionViewModel { Position = new Position() });

        window.SearchSymbol("B");
        window.SearchSymbol("BRK");

        Client.Tests.Peers.Eventually(() => window.MruList is List<SymbolLookupDetail> { Count: 2 } matches && matches[0].SymbolTitle == "BRK.B");
        Assert.Equal(new[] { "B", "BRK" }, servers.Searches.TakeLast(2));
        Assert.Equal("BRK", window.Position.Symbol);
    }
}
