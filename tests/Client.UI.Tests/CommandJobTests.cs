using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.DataProviders;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using DevExpress.Mvvm;

namespace Client.UI.Tests;

// Commands of the windows that run through 007's code up to the window: grid export, ticket pre-fill and the
// queries of the blotters and trails.
[Collection("NetMQ")]
public class CommandJobTests
{
    // The save dialog, grid and message box a window hands to the export command.
    private sealed class SaveDialog(string file, bool confirm = true) : ISaveFileDialogService
    {
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public bool ShowDialog() => confirm;
        public string GetFullFileName() => file;
    }

    private sealed class Grid(Exception failure = null) : IExportService
    {
        public readonly List<(ExportType, string)> Exports = new();

        public void ExportTo(ExportType fileType, string fileName)
        {
            if (failure != null) throw failure;
            Exports.Add((fileType, fileName));
        }

        public void ShowPreview() { }
    }

    private sealed class Messages : ICustomMessageBoxService
    {
        public readonly List<string> Shown = new();

        public MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon) => Show(messageBoxText, caption, button, icon, MessageResult.OK);

        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
        {
            Shown.Add(messageBoxText);
            return defaultResult;
        }
    }

    private static List<string> ExportGrid(ExportType type, SaveDialog dialog, Grid grid)
    {
        var messages = new Messages();
        ActionManager.Instance.PerformAction(new CommandInfo { Command = "ExportGrid", Args = new object[] { type, grid, dialog, messages } });
        return messages.Shown;
    }

    // Exporting a grid: the grid goes to the file chosen in a save dialog set up for the export type.
    [Fact]
    public void A_grid_is_exported_to_the_file_chosen_in_the_save_dialog()
    {
        var (dialog, grid) = (new SaveDialog("orders.csv"), new Grid());

        Assert.Equal(new[] { "File Exported Successfully" }, ExportGrid(ExportType.CSV, dialog, grid));
        Assert.Equal(("csv", "CSV|*.csv"), (dialog.DefaultExt, dialog.Filter));
        Assert.Equal((ExportType.CSV, "orders.csv"), grid.Exports.Single());
    }

    // A cancelled dialog exports nothing and says nothing; a failed export tells the file error, else the cause.
    [Fact]
    public void A_cancelled_or_failed_grid_export_tells_why()
    {
        var grid = new Grid();
        Assert.Empty(ExportGrid(ExportType.XLSX, new SaveDialog("orders.xlsx", confirm: false), grid));
        Assert.Empty(grid.Exports);
        Assert.Equal(new[] { "disk full" }, ExportGrid(ExportType.XLSX, new SaveDialog("orders.xlsx"), new Grid(new IOException("disk full"))));
        Assert.Equal(new[] { "no rows" }, ExportGrid(ExportType.XLSX, new SaveDialog("orders.xlsx"), new Grid(new InvalidOperationException("export", new Exception("no rows")))));
        Assert.Equal(new[] { "Something went wrong" }, ExportGrid(ExportType.XLSX, new SaveDialog("orders.xlsx"), new Grid(new InvalidOperationException("export"))));
    }

    private static PositionWithMKTDataObject Position(string direction, decimal quantity, bool option = false) =>
        new(new Position { Symbol = "IBM", Account = "A1", PositionString = direction, CompleteExecQty = quantity, IsOptionTrade = option, MaturityMonthYear = "2025-06", MaturityDay = 20 },
            new L1QuoteData { Bid = 10.1, Ask = 10.2 }, null);

    private static OpenTicketCommandDetails Ticket(string command, params object[] args) => OpenTicketCommandDetails.CreateFromCommandArgs(new CommandInfo { Command = command, Args = args });

    // Flattening a position from the positions window opens a ticket on the other side of the book for the whole
    // quantity.
    [Fact]
    public void A_ticket_opened_to_flatten_a_long_position_sells_its_quantity_at_the_bid()
    {
        var ticket = Ticket("PopulateQOE", "Position", "_Flatten", Position("LONG", 300));

        Assert.Equal(("IBM", "A1", "2", 300m, 10.1), (ticket.Symbol, ticket.Account, ticket.Side, ticket.CompleteQty, ticket.Price));
        Assert.Equal((true, false), (ticket.ForceSide, ticket.IsModify));
    }

    // The pre-fill rules of the other sources: an increase keeps the position's direction, a flat position has
    // nothing to decrease, an option position carries its expiry, a quote side picks price and size, a modify
    // command opens for modifying, a position ticker's row (as its provider streams it) opens at the last price with
    // a short's quantity made positive, and an unknown source opens nothing.
    [Fact]
    public void Tickets_are_prefilled_by_source_and_action()
    {
        var increase = Ticket("PopulateQOE", "Position", "_Increase", Position("SHORT", -200));
        Assert.Equal(("5", 10.1), (increase.Side, increase.Price));
        Assert.Null(Ticket("PopulateQOE", "Position", "_Decrease", Position("FLAT", 0)));
        Assert.Equal(new DateTime(2025, 6, 20), Ticket("OpenOptionQOE", "Position", "_Increase", Position("LONG", 5, option: true)).ExpiryDate);
        var quote = new L1Quote { Symbol = "MSFT", Quote = new L1QuoteData { Bid = 20.1, Ask = 20.3, AskSize = 7 } };
        var ask = Ticket("ModifyQOE", "Quote", quote, "AskSize");
        Assert.Equal(("MSFT", 20.3, 7L, true), (ask.Symbol, ask.Price, ask.Quantity, ask.IsModify));
        var ticker = Ticket("PopulateOE", "MktTicker", "AMZN");
        Assert.Equal(("AMZN", 0.0), (ticker.Symbol, ticker.Price));
        var row = new PositionWithMKTData(new Position { Symbol = "IBM", Account = "A1", PositionString = "SHORT", CompleteExecQty = -200 }, new L1QuoteData { DisplayLast = 10.15 }, null);
        var fromPosition = Ticket("PopulateOE", "PositionTicker", row, true);
        Assert.Equal(("IBM", "A1", 200m, 10.15), (fromPosition.Symbol, fromPosition.Account, fromPosition.CompleteQty, fromPosition.Price));
        Assert.Null(Ticket("PopulateQOE", "Chart", "IBM"));
    }

    // A position ticker's row whose symbol has no market data yet still opens a ticket, without a price.
    [Fact]
    public void A_ticket_opens_from_a_position_ticker_row_without_market_data()
    {
        var row = new PositionWithMKTData(new Position { Symbol = "IBM", Account = "A1", PositionString = "LONG", CompleteExecQty = 200 }, null, null);
        var ticket = Ticket("PopulateOE", "PositionTicker", row, true);
        Assert.Equal(("IBM", 200m, (double?)null), (ticket.Symbol, ticket.CompleteQty, ticket.Price));
    }

    // A quote row given the quote it already shows again (the market watch does so on each row edit) keeps following it.
    [Fact]
    public void A_quote_row_given_its_quote_again_still_follows_it()
    {
        var data = new L1QuoteData { Bid = 20.1 };
        var row = new L1Quote { Symbol = "MSFT", Quote = data };
        row.Quote = data;
        var changes = new List<string>();
        row.PropertyChanged += (_, e) => changes.Add(e.PropertyName);
        data.Bid = 20.2;
        Assert.Contains(nameof(L1Quote.Bid), changes);
    }

    // The queries of the blotters and trails: the trader's accounts limit the own ones (in SQL quotes doubled, in
    // the predicate as they are), a firm filter is added to both, paged ones get a LIMIT, positions go through the
    // market-data provider with the locate summary inside, and a query without a fallback has none.
    [Fact]
    public void Blotter_and_trail_queries_carry_the_traders_accounts_filters_pages_and_market_data()
    {
        Session.Start();
        var generator = QueryGenerator.Instance;
        var accounts = new[] { Session.Seed("CmbAccounts", new { Value = "A1" }), Session.Seed("CmbAccounts", new { Value = "O'Neil" }) };
        generator.GlobalQueryCondition = generator.GlobalQueryPredicate = null;
        try
        {
            var orders = generator.GetContinousQueryRequest(QueryType.Orders).QueryObject;
            Assert.Equal(("u1_B1_Orders", (int)RequestType.Continuos), (orders.QueryKey, orders.RequestType));
            Assert.Equal("SELECT * FROM \"Orders\".\"ORDER\" WHERE IsOptionTrade=FALSE AND  ( Account IN (  'A1', 'O''Neil' ) )", orders.Query);
            Assert.Equal("IsOptionTrade=FALSE AND  ( Account IN (  \"A1\", \"O'Neil\" ) )", orders.Predicate);
            var firm = generator.GetContinousQueryRequest(QueryType.FilteredExecOrderRecords, false, "(BoothID = 'B2')", "", "firm").QueryObject;
            Assert.Equal(("firm", "SELECT * FROM \"Executions\".EXECUTION WHERE IsOptionTrade='false' AND (BoothID = 'B2')", "IsOptionTrade==false AND (BoothID = \"B2\")"),
                (firm.QueryKey, firm.Query, firm.Predicate));
            Assert.EndsWith("( Account IN (  'A1', 'O''Neil' ) ) LIMIT 5000 ", generator.GetContinousQueryRequest(QueryType.PaginationExecutions).QueryObject.Query);
            var positions = generator.GetContinousQueryRequest(QueryType.EquityPositions);
            Assert.Equal(("PositionsWithMktDataDTO", "PositionProviderDTO", "LocateSummaryProviderDTO"),
                (positions.Provider, positions.QueryObject.InnerQuery.Provider, positions.QueryObject.InnerQuery.QueryObject.InnerQuery.Provider));
            // Unsubscribing positions unsubscribes their locate summary query too, and does not ask for it again.
            var locates = generator.GetUnsubscribeQueryRequest(QueryType.EquityPositions).QueryObject.InnerQuery.QueryObject.InnerQuery.QueryObject;
            Assert.Equal(("u1_B1_LocateSummary", (int)RequestType.Unsubscribe), (locates.QueryKey, locates.RequestType));
            Assert.Equal("u1_B1_AuditTrail", generator.GetUnsubscribeQueryRequest(QueryType.AuditTrail).QueryObject.QueryKey);
            Assert.Null(generator.GetContinousQueryRequest(QueryType.Orders, fallback: true));
        }
        finally
        {
            accounts.ToList().ForEach(remove => remove());
            generator.GlobalQueryCondition = generator.GlobalQueryPredicate = null;
        }
    }
}
