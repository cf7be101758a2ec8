/*
 * Drives the client's business objects directly, with no view or feed. Each fact either sets
 * properties by hand or feeds an ExpandoObject from Message to UpdateMarketDataWith, then compares
 * tuples of the derived properties in one assertion. The facts share no fields. Two facts change
 * the process-wide CultureInfo.CurrentCulture and restore it in finally, so later tests see the
 * culture they started with.
 */
using System.Dynamic;
using System.Globalization;
using Client.Global.Helper;
using Client.LibBO.Transactional;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using DevExpress.XtraEditors.DXErrorProvider;

namespace Client.Tests;

// The rules of the order, execution, audit-trail and market-data objects that blotters, tickets and market windows show.
public class BusinessObjectTests
{
    /// <summary>
    /// Fills the ExpandoObject through its dictionary view, so each field name becomes a member the
    /// update code can read by name. A repeated key overwrites the earlier value.
    /// </summary>
    private static ExpandoObject Message(params (string Key, object Value)[] fields)
    {
        var message = new ExpandoObject();
        foreach (var (key, value) in fields)
            ((IDictionary<string, object>)message)[key] = value;
        return message;
    }

    [Fact]
    public void Order_filters_pick_open_buy_sell_short_and_cancelled_orders()
    {
        var working = new Order { StatusDesc = "New", Side = "1" };
        var filled = new Order { StatusDesc = "Filled", Side = "2" };
        var shortCancelled = new Order { StatusDesc = "Cancelled", Side = "5" };
        var manual = new Order { StatusDesc = "Manual Cxl", Side = "1" };

        // Of the four orders, only the "New" one counts as open. Where keeps the input order, and
        // Assert.Equal compares the sequences element by element.
        Assert.Equal(new[] { working }, new[] { working, filled, shortCancelled, manual }.Where(PredicatesHelper.OpenOrderPredicate));
        Assert.True(PredicatesHelper.BuyOrderPredicate(working) && PredicatesHelper.SellOrderPredicate(filled) && PredicatesHelper.ShortOrderPredicate(shortCancelled));
        // A side with a leading space is not a buy, so the match on the side code is exact, with
        // no trimming.
        Assert.False(PredicatesHelper.BuyOrderPredicate(new Order { Side = " 1" }));
        // "Manual Cxl" is kept out of the plain cancel filter and only matches the manual cancel
        // predicate.
        Assert.True(PredicatesHelper.CancelOrderPredicate(shortCancelled) && !PredicatesHelper.CancelOrderPredicate(manual));
        Assert.True(PredicatesHelper.ManualCancelOrderPredicate(manual));
    }

    [Fact]
    public void Execution_describes_its_cover_and_capacity_codes()
    {
        var execution = new Execution { CoveredOrUncovered = '1', CustomerOrFirm = '1' };
        Assert.Equal(("UnCovered", "FIRM"), (execution.CoveredOrUncoveredDescription, execution.CustomerOrFirmDescription));

        // An unknown capacity code gives an empty description, not null or an exception.
        execution.CustomerOrFirm = 'Z';
        Assert.Equal(string.Empty, execution.CustomerOrFirmDescription);
    }

    [Fact]
    public void Audit_trail_rows_are_labelled_by_message_exec_and_leg()
    {
        var accepted = new AuditTrail { MsgType = "8", ExecType = "0", QOrderID = 123, BoothID = "B7", SideDesc = "Buy", OpenClose = 79 };
        // The composite ID joins the order ID and the booth with an underscore (123 and "B7" give
        // "123_B7"). The side text and the open/close field together give "BO".
        Assert.Equal(("Order Accepted", "123_B7", "BO"), (accepted.Action, accepted.CompositeOrderBoothID, accepted.SideDescWithOpenClose));

        var legFill = new AuditTrail { MsgType = "8", ExecType = "1", ExecTransType = "0", LegRefID = "L1", IsComplexTrade = true, Price = 1234.5, OrdType = "2" };
        // A complex leg's limit price is shown with a thousands separator and two decimals: 1234.5
        // becomes "1,234.50".
        Assert.Equal(("Partial Fill", "1,234.50"), (legFill.Action, legFill.PriceDesc));

        // A complex limit order priced at 0 shows "EVN" instead of a number.
        var evenPackage = new AuditTrail { MsgType = "68", IsComplexTrade = true, Price = 0, OrdType = "2" };
        Assert.Equal(("Order Created", "EVN", "LMT"), (evenPackage.Action, evenPackage.PriceDesc, evenPackage.OrderTypeDesc));

        // A cancel whose proprietary exec type is "\n" reads as manual. A stop order shows "STOP"
        // as its price and its stop as "@9.50". An unset user name shows as "-".
        var manualCancel = new AuditTrail { MsgType = "8", ExecType = "4", PropExecType = "\n", OrdType = "3", StopPx = 9.5 };
        Assert.Equal(("Manual Cancelled", "STOP", "@9.50", "-"), (manualCancel.Action, manualCancel.PriceDesc, manualCancel.StopPrice, manualCancel.UserName));
        // An execution type with no mapping leaves Action null.
        Assert.Null(new AuditTrail { MsgType = "8", ExecType = "8" }.Action);
    }

    [Fact]
    public void L1_quote_takes_feed_updates_with_trends_times_lots_and_warnings()
    {
        var quote = new L1QuoteData();
        // Symbol and Bid arrive as lists, while the other fields are plain values. BidSize is
        // counted in lots: 3 lots of 100 give a BidQuantity of 300. "09:30:01.5" parses to 9:30:01
        // and 500 ms.
        quote.UpdateMarketDataWith(Message(("Symbol", new List<object> { "IBM" }), ("Bid", new List<object> { 10.5, 1L }), ("BidSize", 3L),
            ("BidTime", "09:30:01.5"), ("LotSize", 100L), ("Last", 10.75), ("PermissionId", 5L), ("ShortSalePriceRestricted", "0x41"),
            ("TradingStatus", "0x48"), ("TradingStatusReason", "0x41")));

        Assert.Equal(("IBM", 10.5, DataTrend.Up, 300L, 10.75), (quote.Symbol, quote.Bid.Value, quote.BidTrend.Value, quote.BidQuantity.Value, quote.DisplayLast.Value));
        Assert.Equal(new TimeSpan(0, 9, 30, 1, 500), quote.BidTime);
        var info = new ErrorInfo();
        quote.GetPropertyError(nameof(L1QuoteData.Symbol), info);
        Assert.Equal(ErrorType.Warning, info.ErrorType);
        // The trading-status and short-sale codes become warning lines on Symbol, halt first,
        // joined by a newline.
        Assert.Equal("Trading Halt: Additional Information Requested\nShort Sale Price Restricted: Short Sale Restriction Activated", info.ErrorText);

        // A later message with another status code and an empty restriction clears both:
        // TradingStatus becomes "" and no error is left.
        quote.UpdateMarketDataWith(Message(("TradingStatus", "0x54"), ("ShortSalePriceRestricted", "")));
        info = new ErrorInfo();
        quote.GetPropertyError(nameof(L1QuoteData.TradingStatus), info);
        Assert.Equal(("", ErrorType.None, ""), (quote.TradingStatus, info.ErrorType, info.ErrorText));
    }

    [Fact]
    public void Market_maker_quote_becomes_an_ask_and_a_bid_depth_row()
    {
        var quote = new MarketMakerQuoteData();
        quote.UpdateMarketDataWith(Message(("MarketMakerId", "NITE"), ("Ask", new List<object> { 10.2, 0L }), ("AskSize", 400L),
            ("AskTime", "09:31:00"), ("Bid", 10.1), ("BidSize", 200L)));

        // One market-maker quote yields two depth rows, the ask first, keyed "A:" or "B:" plus the
        // maker ID, with sizes as doubles.
        var rows = quote.ToL2Data().ToList();
        Assert.Equal(new[] { ("A:NITE", 'A', 10.2, 400.0, "NITE"), ("B:NITE", 'B', 10.1, 200.0, "NITE") },
            rows.Select(x => (x.MapKey, x.BidOrAsk, x.Price, x.Size, x.Maker)));
        Assert.Equal(new TimeSpan(9, 31, 0), rows[0].Time);
        Assert.False(rows[0].IsBook);
    }

    [Fact]
    public void Option_positions_get_their_osi_symbol()
    {
        // The expected symbol is the root padded to six characters, then yymmdd, a put/call letter
        // and the strike times 1000 in eight digits: 90.5 becomes 00090500, 525 becomes 00525000.
        Assert.Equal("AAPL  140221P00090500", MktLibBoHelper.GetOSIFromOptionsFields("AAPL", 90.5m, "2014-02", 21, 48));
        Assert.Equal("SPY   240607C00525000", MktLibBoHelper.GetOSIFromOptionsFields("SPY", 525m, "202406", 7, 1));
        // 525.1234 × 1000 is not whole, so no symbol is made and the result is empty.
        Assert.Equal(string.Empty, MktLibBoHelper.GetOSIFromOptionsFields("SPY", 525.1234m, "202406", 7, 1));
        // A strike read with four decimals, and a desk whose culture writes a decimal comma.
        Assert.Equal("AAPL  140221P00090500", MktLibBoHelper.GetOSIFromOptionsFields("AAPL", 90.5000m, "2014-02", 21, 48));
        var culture = CultureInfo.CurrentCulture;
        // Under a culture with a decimal comma the symbol is unchanged, so the strike's digits do
        // not follow the current culture.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            Assert.Equal("AAPL  140221P00090500", MktLibBoHelper.GetOSIFromOptionsFields("AAPL", 90.5m, "2014-02", 21, 48));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Expiry_tabs_are_headed_by_day_or_by_month()
    {
        var culture = CultureInfo.CurrentCulture;
        // Fixes English month names. A full date heads its tab by day ("Mar 15, 2024"), a
        // year-month heads it by month ("Mar'24").
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        try
        {
            Assert.Equal("Mar 15, 2024", new ExpiryCalendarInfo("2024-03-15").HeaderText);
            Assert.Equal("Mar'24", new ExpiryCalendarInfo("2024-03").HeaderText);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Chart_bars_are_stamped_in_utc_from_eastern_time()
    {
        var winter = new OHLCData();
        winter.UpdateMarketDataWith(Message(("DateTime", "2024-01-15 09:30:00.0"), ("Open", 10L), ("Close", 11.5)));
        var summer = new OHLCData();
        summer.UpdateMarketDataWith(Message(("DateTime", "2024-07-15 09:30:00")));

        // Times are read as US Eastern: 09:30 in January (UTC−5) becomes 14:30Z, and in July
        // (UTC−4) 13:30Z. Stamps with and without a fraction both parse, and an integer Open of 10
        // reads back as 10.0.
        Assert.Equal(("2024-01-15T14:30:00.000Z", 10.0, 11.5), (winter.DT, winter.Open.Value, winter.Close.Value));
        Assert.Equal("2024-07-15T13:30:00.000Z", summer.DT);
    }
}
