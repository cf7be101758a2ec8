/*
 * Sends the argument arrays that the ticket view models build through OrderManager.PerformAction,
 * then reads what the fixture's order server received as ExpandoObject fields. UIHelper's
 * validation, fat-finger and reply-parsing methods are also called directly. A Trader goes where
 * the message box goes: the tests read the texts it recorded in Shown and set the reply it gives
 * in Answer. Tests that expect nothing to be sent wait 300 ms on the fixture's order queue and
 * assert that it stays empty.
 */
using System.Dynamic;
using System.Runtime.CompilerServices;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.UI.Data;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;

namespace Client.UI.Tests;

// Order entry (tickets, quick entry, modify, cancel) from the command the ticket's view model gives OrderManager
// down to what the booth's order server receives. The ticket view models themselves need WPF.
[Collection("NetMQ")]
public class OrderEntryTests(UIServers servers) : IClassFixture<UIServers>
{
    /// <summary>
    /// A limit buy of 100 IBM at 10.5 on the fixture's account, booth and route, which the
    /// validation below accepts. Each test changes a fresh copy so that one rule fails at a time.
    /// </summary>
    private static BindableOEMessage Buy() => new()
    {
        MessageTag = 68, Account = UIServers.Account, ClientID = "Account 12", BoothID = UIServers.Booth, Symbol = "IBM", Side = "1",
        OrderQty = 100, CompleteQty = 100, Price = 10.5m, OrdType = "2", TimeInForce = "0", Destination = UIServers.Route
    };

    // As CustomQuickEntryViewModel.SendOrder passes them: message, message box, confirmation flag, ticket settings,
    // fat-finger text, peg flag and price, locate permission.
    private static CommandInfo Send(BindableOEMessage order, Trader trader) =>
        new() { Command = "SendOrder", Args = new object[] { order, trader, true, null, "", false, 0m, true } };

    /// <summary>
    /// Waits up to UIServers.Wait for the next order the server got, so a send that never arrives
    /// fails here.
    /// </summary>
    private ExpandoObject Received()
    {
        Assert.True(servers.Orders.TryTake(out var order, UIServers.Wait));
        return order;
    }

    [Fact]
    public void Stock_order_is_confirmed_by_the_trader_then_reaches_the_booths_order_server()
    {
        var trader = new Trader();

        // With the confirmation flag true, the trader is asked before sending, and the order goes
        // out once the confirmation is accepted.
        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(Send(Buy(), trader)));

        var order = Received();
        // The received fields are read back as double and long, so the decimal 10.5m and the
        // quantity 100 compare as 10.5 and 100L.
        Assert.Equal((68, UIServers.Account, "IBM", "1", 100L, 10.5, "2", "0", UIServers.Route),
            (order.GetValue<int>("MessageTag"), order.GetValue<string>("Account"), order.GetValue<string>("Symbol"), order.GetValue<string>("Side"), order.GetValue<long>("OrderQty"),
             order.GetValue<double>("Price"), order.GetValue<string>("OrdType"), order.GetValue<string>("TimeInForce"), order.GetValue<string>("Destination")));
        // Single shows that exactly one message box was raised, the confirmation naming the route.
        Assert.StartsWith("Are you sure you want to send the following order to 'Route 12' ?", trader.Shown.Single());
    }

    [Fact]
    public void Option_order_carries_the_contract_and_is_summarised_with_it()
    {
        var trader = new Trader();
        var order = new BindableOEMessage
        {
            MessageTag = 68, Account = UIServers.Account, ClientID = "Account 12", BoothID = UIServers.Booth, Symbol = "IBM", UnderlyingSymbol = "IBM", OptionSymbol = "IBM",
            IsOptionTrade = true, PutOrCall = "1", StrikePrice = 150m, ExpiryDate = DateTime.Today.AddDays(30), OpenClose = 'O', CustomerOrFirm = "0", Selvatro = "S1",
            Side = "1", OrderQty = 2, Price = 3.2m, OrdType = "2", TimeInForce = "0", Destination = UIServers.Route
        };

        // As OptionQuickEntryViewModel passes them: message, message box, confirmation flag, ticket settings, text, peg flag and price.
        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(new CommandInfo
        {
            Command = "SendOptionOrder", Args = new object[] { order, trader, true, null, "", false, 0m }
        }));

        var sent = Received();
        // The option contract travels with the order: put/call, strike, the OpenClose char and the
        // capacity in CustomerOrFirm.
        Assert.Equal(("1", 150.0, 'O', "0", 2L), (sent.GetValue<string>("PutOrCall"), sent.GetValue<double>("StrikePrice"), sent.GetValue<char>("OpenClose"),
            sent.GetValue<string>("CustomerOrFirm"), sent.GetValue<long>("OrderQty")));
        // The confirmation text includes an option description line.
        Assert.Contains("Option Desc\t\t : IBM", trader.Shown.Single());
    }

    [Fact]
    public void Complex_order_sends_the_package_to_a_complex_only_route_after_its_legs_pass()
    {
        var trader = new Trader();
        var order = Buy();
        order.IsComplexTrade = true;
        order.ComplexOrderFields = "legs";
        (order.CustomerOrFirm, order.Selvatro, order.Destination) = ("0", "S1", UIServers.ComplexRoute);
        // Builds a call leg 30 days out. The two legs below are on opposite sides at strikes 150
        // and 160, so they pass leg validation.
        ComplexLegData Leg(string side, decimal strike) => new()
        {
            Symbol = "IBM", OptionSymbol = "IBM", Side = side, PutOrCall = "Call", StrikePrice = strike, ExpiryDate = DateTime.Today.AddDays(30), Quantity = 1, Ratio = 1
        };

        // As ComplexOrderQuickEntryViewModel passes them: message, legs, message box, confirmation flag, ticket settings, text, locate permission.
        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(new CommandInfo
        {
            Command = "SendComplexOrder", Args = new object[] { order, new List<ComplexLegData> { Leg("1", 150m), Leg("2", 160m) }, trader, true, null, "", true }
        }));

        var sent = Received();
        // The package's ComplexOrderFields text arrives unchanged, on the complex route.
        Assert.Equal(("legs", UIServers.ComplexRoute), (sent.GetValue<string>("ComplexOrderFields"), sent.GetValue<string>("Destination")));
        // The confirmation shows the symbol with a -Complex suffix.
        Assert.Contains("Symbol\t\t\t : IBM-Complex", trader.Shown.Single());
    }

    [Fact]
    public void Modify_sends_a_replace_of_the_order_and_an_away_trade_is_refused()
    {
        var trader = new Trader();
        var order = Buy();
        order.QOrderID = 77;

        // As CustomQuickEntryViewModel passes them in modify mode (through the executed quantity and both permissions).
        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(new CommandInfo
        {
            Command = "ReplaceOrder", Args = new object[] { order, trader, true, null, "", 0L, false, 0m, true, true }
        }));

        var sent = Received();
        // A replace arrives as MessageTag 510 with SubMessageTag 'G' and carries the QOrderID of
        // the order being replaced.
        Assert.Equal((510, (int)'G', 77L), (sent.GetValue<int>("MessageTag"), sent.GetValue<int>("SubMessageTag"), sent.GetValue<long>("QOrderID")));
        // Destination "L" is the code that triggers the away-trade rules in the validation test. A
        // modify refuses it and reports why before any other argument matters, even with only two
        // args.
        order.Destination = "L";
        Assert.Equal(OrderManagerResponse.OrderNotAllowed, OrderManager.Instance.PerformAction(new CommandInfo { Command = "ReplaceOrder", Args = new object[] { order, trader } }));
        Assert.Equal("Away Trade order cannot be modified", trader.Shown.Last());
        // Nothing more may reach the server after the refusal.
        Assert.False(servers.Orders.TryTake(out _, 300));
    }

    [Fact]
    public void Cancel_buys_sends_a_cancel_for_each_open_buy_order_only()
    {
        // Builds a blotter row for the fixture's account and booth with the given ID, side and
        // status.
        Order Row(long id, string side, string status) => new() { QOrderID = id, Side = side, StatusDesc = status, Account = UIServers.Account, BoothID = UIServers.Booth, Symbol = "IBM" };
        var trader = new Trader();

        // As the Level II window passes them: the selected rows, the message box and its confirmation flag.
        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(new CommandInfo
        {
            Command = "CancelBuyOrder", Args = new object[] { new List<object> { Row(1, "1", "New"), Row(2, "2", "New"), Row(3, "1", "Filled"), Row(4, "1", "Partially Filled") }, trader, true }
        }));

        // Only rows 1 and 4 are open buys: row 2 is side "2" and row 3 is Filled. So exactly two
        // cancels arrive, in the order of the selection.
        var cancels = new[] { Received(), Received() };
        Assert.Equal(new[] { 1L, 4L }, cancels.Select(cancel => cancel.GetValue<long>("QOrderID")));
        // Each cancel is MessageTag 510 with SubMessageTag 'F', sent as the fixture's user.
        Assert.All(cancels, cancel => Assert.Equal((510, (int)'F', "trader12"), (cancel.GetValue<int>("MessageTag"), cancel.GetValue<int>("SubMessageTag"), cancel.GetValue<string>("OriginatingUserDesc"))));
        // One confirmation covers all the selected rows.
        Assert.Equal("Do you want to cancel selected orders ?", trader.Shown.Single());
        Assert.False(servers.Orders.TryTake(out _, 300));
    }

    /// <summary>
    /// Applies one change to a fresh Buy and runs the validator a ticket would run. The result is
    /// the message of each failed rule, each ending in \r, or an empty string when everything
    /// passes.
    /// </summary>
    private static string Errors(Action<BindableOEMessage> change, bool option = false)
    {
        var order = Buy();
        change(order);
        IDictionary<string, object> fields = new ExpandoObject();
        return option ? UIHelper.ValidateFeildsAndFillData(ref fields, BindableOEMessage.properties, order, IsOptionOrder: true)
            : UIHelper.ValidateEquityFieldldsAndFillData(ref fields, BindableOEMessage.properties, order);
    }

    [Fact]
    public void Stock_order_validation_names_each_field_the_trader_may_not_use()
    {
        Assert.Equal("You are not permitted for the Account\r", Errors(order => order.Account = "OTHER"));
        // Failures are collected, not stopped at the first one: side "9" and quantity 0 each add a
        // line.
        Assert.Equal("You are not permitted for the Side\rInvalid Quantity Provided!\r", Errors(order => (order.Side, order.OrderQty) = ("9", 0)));
        // A MaxFloor equal to the 100 quantity is rejected, and so is a null price on a limit
        // order.
        Assert.Equal("Max Floor is equal to Quantity!\rInvalid Price Provided!\r", Errors(order => (order.MaxFloor, order.Price) = (100, null)));
        // Order type "4" fails twice, once for the missing stop price and once for permission;
        // time in force "9" is also not permitted.
        Assert.Equal("Invalid Stop Price Provided!\rYou are not permitted for the Order Type\rYou are not permitted for the Time In Force\r",
            Errors(order => (order.OrdType, order.TimeInForce) = ("4", "9")));
        Assert.Equal("You are not permitted for the Destination\r", Errors(order => order.Destination = "DST99"));
        // Destination "L" is accepted on a plain limit order, although DST99 is refused.
        Assert.Equal("", Errors(order => order.Destination = "L"));
        // On that away-trade destination, a market order with fill fields breaks two rules.
        Assert.Equal("Away Trade Order cannot be created with Mkt Order!\rOrder Type LMT is supported for Away Trade.\r",
            Errors(order => (order.Destination, order.IsFillFields, order.OrdType) = ("L", "8=1|", "1")));
        // A fractional 10.5 quantity on a limit order fails the fractional rules, and the default
        // route is refused for it too.
        Assert.Equal("You are not permitted for the Destination\rFractional Order cannot be created with Lmt Order!\rOrder Type Mkt is supported for fractional quantity.\r",
            Errors(order => order.CompleteQty = 10.5m));
    }

    [Fact]
    public void Option_order_validation_checks_the_contract_capacity_and_selvatro()
    {
        // An option order with no contract fields and an expiry of yesterday reports seven errors.
        // Sorting them keeps the check independent of the order they are reported in.
        Assert.Equal(new[] { "Capacity Not Provided!", "Invalid Expiry Date!", "Invalid Strike Price Provided!", "Put/Call Not Provided!", "SELVATRO Not Provided!", "Ticker Symbol Not Provided!", "Underlying Symbol Not Provided!" },
            Errors(order => order.ExpiryDate = DateTime.Today.AddDays(-1), option: true).Split('\r', StringSplitOptions.RemoveEmptyEntries).Order());
        // With the contract filled in, only the unpermitted capacity "9" and put/call "7" remain.
        Assert.Equal("You are not permitted for the Capacity\rYou are not permitted for the Put/Call\r", Errors(order =>
        {
            (order.StrikePrice, order.UnderlyingSymbol, order.OptionSymbol, order.PutOrCall, order.ExpiryDate) = (150m, "IBM", "IBM", "7", DateTime.Today);
            (order.CustomerOrFirm, order.Selvatro) = ("9", "S1");
        }, option: true));
    }

    [Fact]
    public void Complex_order_lists_each_leg_error_once_and_sends_nothing()
    {
        var trader = new Trader();
        var order = Buy();
        (order.IsComplexTrade, order.CustomerOrFirm, order.Selvatro) = (true, "0", "S1");
        var legs = new List<ComplexLegData>
        {
            new() { Symbol = "IBM", OptionSymbol = "IBM", Side = "5", PutOrCall = "P", StrikePrice = 0, ExpiryDate = DateTime.Today, Quantity = 1, Ratio = 1 },
            new() { Symbol = "IBM", OptionSymbol = "IBM", Side = "2", PutOrCall = "Call", StrikePrice = 0, ExpiryDate = DateTime.Today.AddDays(-1), Quantity = 0, Ratio = 1 },
            new() { Symbol = "IBM", Side = "9", IsEquityLeg = true, Quantity = 100, Ratio = 1 }
        };

        // Failed legs give OrderError with every error in one message box, and nothing is sent.
        Assert.Equal(OrderManagerResponse.OrderError, OrderManager.Instance.PerformAction(new CommandInfo { Command = "SendComplexOrder", Args = new object[] { order, legs, trader } }));

        // Each leg error appears once even when several legs share it: both option legs have
        // strike 0, and side permission fails for at least one of sides "5" and "9".
        Assert.Equal(new[] { "Invalid Leg Expiry Date(s)!", "Invalid Leg Quantity(s) Provided!", "Invalid Leg Strike Price(s) Provided!", "You are not permitted for the Leg Side(s)" },
            trader.Shown.Single().Split('\r', StringSplitOptions.RemoveEmptyEntries).Order());
        Assert.False(servers.Orders.TryTake(out _, 300));
    }

    [Fact]
    public void Fat_finger_checks_warn_of_price_size_duplicates_and_uncovered_sales_and_the_trader_can_stop_the_order()
    {
        // GeneralSettings' constructor builds WPF key gestures; the checks read only its plain limits.
        var limits = (GeneralSettings)RuntimeHelpers.GetUninitializedObject(typeof(GeneralSettings));
        (limits.AllowPercentageAway, limits.PercentageAway, limits.AllowCentsAway, limits.CentsAway) = (true, 10m, true, 50m);
        (limits.AllowMaxShares, limits.MaxShares, limits.AllowDuplicateOrder, limits.AllowLongSalesBypassLocateReq) = (true, 500, false, false);
        var quote = new L1Quote { Quote = new L1QuoteData { Bid = 8, Ask = 12 } };
        var order = Buy();
        (order.Price, order.CompleteQty) = (10m, 1000);

        var warning = UIHelper.OrderFatFingerChecks(order, order, quote, limits, null, null);

        // The bid is 8, so the buy at 10 is (10-8)/8 = 25% and 10-8 = 200 cents away, past the 10%
        // and 50-cent limits. 1000 shares is 500 over the maximum of 500. Passing the same order
        // as the second argument, with duplicates disallowed, adds the duplicate warning.
        Assert.Equal("Price % away exceeded by : 25 %  !\rCents away exceeded by : 200 cents  ! \rMax shares exceeded by : 500 ! \rDuplicate order !\r", warning);
        (order.Side, order.OrdType, order.CompleteQty) = ("2", "1", 100);
        // A market sell of 100 against a position of 50, with the locate bypass disallowed, gives
        // the locate warning alone.
        Assert.Equal("Long sales are bypassing the locate requirement  !\r", UIHelper.OrderFatFingerChecks(order, null, quote, limits, new Position { CompleteExecQty = 50 }, null));

        // With the confirmation off, the ticket still asks about the warning alone, and No stops the order.
        var trader = new Trader { Answer = MessageResult.No };
        // The confirmation flag is false but a warning is given. The trader is still asked, and
        // the No answer returns OrderNotConfirm.
        Assert.Equal(OrderManagerResponse.OrderNotConfirm, OrderManager.Instance.PerformAction(new CommandInfo { Command = "SendOrder", Args = new object[] { Buy(), trader, false, null, warning, false, 0m, true } }));
        // Without the confirmation, the box shows only two newlines and then the warning, with no
        // order summary.
        Assert.Equal("\n\n" + warning, trader.Shown.Single());
        Assert.False(servers.Orders.TryTake(out _, 300));
    }

    // The order server's replies are "field=value" pairs (1 reply type, 2 operation, 3 text, 4 extra parameters, the
    // locate ones "tag=value" joined by "@"); a reply that is plain text keeps it as the message and counts as an error.
    [Fact]
    public void Server_replies_are_read_by_field_and_plain_text_is_an_error_message()
    {
        // Field 1=2 reads as a question and 2=5 as the locate operation. The quoted text keeps its
        // inner '|' and loses its quotes.
        var locate = UIHelper.ProcessServerResponse("1=2|2=5|3=\"Locate needed | 300 shares\"|4=131=Q7@38=300");
        // Field 4 is split only at its first '=', so its value "131=Q7@38=300" is parsed again
        // with '=' and '@'.
        var extra = UIHelper.ParseMessage(locate.ExtraParams, "=", "@");
        // Text with no fields gives no reply type, no operation and no extra parameters, and is
        // kept as the message.
        var timeout = UIHelper.ProcessServerResponse("Request timeout");

        Assert.Equal((ENServerReplyType.SERVER_REPLY_QUESTION, ENServerReplyOperations.OPERATION_LOCATE, "Locate needed | 300 shares", "Q7", "300"),
            (locate.ReplyType, locate.Operation, locate.Message, extra["131"], extra["38"]));
        Assert.Equal((ENServerReplyType.SERVER_REPLY_NONE, ENServerReplyOperations.OPERATION_NONE, "Request timeout", false),
            (timeout.ReplyType, timeout.Operation, timeout.Message, timeout.ExtraParamsAvailable));
        // The default separators are '=' and '|', and a repeated key keeps its last value.
        Assert.Equal("b", UIHelper.ParseMessage("1=a|1=b")["1"]);
    }
}
