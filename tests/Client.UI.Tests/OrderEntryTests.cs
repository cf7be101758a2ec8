using System.Dynamic;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.UI.Data;
using Client.UI.Managers;

namespace Client.UI.Tests;

// Order entry (tickets, quick entry, modify, cancel) from the command the ticket's view model gives OrderManager
// down to what the booth's order server receives. The ticket view models themselves need WPF.
[Collection("NetMQ")]
public class OrderEntryTests(UIServers servers) : IClassFixture<UIServers>
{
    private static BindableOEMessage Buy() => new()
    {
        MessageTag = 68, Account = UIServers.Account, ClientID = "Account 12", BoothID = UIServers.Booth, Symbol = "IBM", Side = "1",
        OrderQty = 100, CompleteQty = 100, Price = 10.5m, OrdType = "2", TimeInForce = "0", Destination = UIServers.Route
    };

    // As CustomQuickEntryViewModel.SendOrder passes them: message, message box, confirmation flag, ticket settings,
    // fat-finger text, peg flag and price, locate permission.
    private static CommandInfo Send(BindableOEMessage order, Trader trader) =>
        new() { Command = "SendOrder", Args = new object[] { order, trader, true, null, "", false, 0m, true } };

    private ExpandoObject Received()
    {
        Assert.True(servers.Orders.TryTake(out var order, UIServers.Wait));
        return order;
    }

    [Fact]
    public void Stock_order_is_confirmed_by_the_trader_then_reaches_the_booths_order_server()
    {
        var trader = new Trader();

        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(Send(Buy(), trader)));

        var order = Received();
        Assert.Equal((68, UIServers.Account, "IBM", "1", 100L, 10.5, "2", "0", UIServers.Route),
            (order.GetValue<int>("MessageTag"), order.GetValue<string>("Account"), order.GetValue<string>("Symbol"), order.GetValue<string>("Side"), order.GetValue<long>("OrderQty"),
             order.GetValue<double>("Price"), order.GetValue<string>("OrdType"), order.GetValue<string>("TimeInForce"), order.GetValue<string>("Destination")));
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
        Assert.Equal(("1", 150.0, 'O', "0", 2L), (sent.GetValue<string>("PutOrCall"), sent.GetValue<double>("StrikePrice"), sent.GetValue<char>("OpenClose"),
            sent.GetValue<string>("CustomerOrFirm"), sent.GetValue<long>("OrderQty")));
        Assert.Contains("Option Desc\t\t : IBM", trader.Shown.Single());
    }

    [Fact]
    public void Complex_order_sends_the_package_after_its_legs_pass()
    {
        var trader = new Trader();
        var order = Buy();
        order.IsComplexTrade = true;
        order.ComplexOrderFields = "legs";
        order.CustomerOrFirm = "0";
        ComplexLegData Leg(string side, decimal strike) => new()
        {
            Symbol = "IBM", OptionSymbol = "IBM", Side = side, PutOrCall = "Call", StrikePrice = strike, ExpiryDate = DateTime.Today.AddDays(30), Quantity = 1, Ratio = 1
        };

        // As ComplexOrderQuickEntryViewModel passes them: message, legs, message box, confirmation flag, ticket settings, text, locate permission.
        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(new CommandInfo
        {
            Command = "SendComplexOrder", Args = new object[] { order, new List<ComplexLegData> { Leg("1", 150m), Leg("2", 160m) }, trader, true, null, "", true }
        }));

        Assert.Equal("legs", Received().GetValue<string>("ComplexOrderFields"));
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
        Assert.Equal((510, (int)'G', 77L), (sent.GetValue<int>("MessageTag"), sent.GetValue<int>("SubMessageTag"), sent.GetValue<long>("QOrderID")));
        order.Destination = "L";
        Assert.Equal(OrderManagerResponse.OrderNotAllowed, OrderManager.Instance.PerformAction(new CommandInfo { Command = "ReplaceOrder", Args = new object[] { order, trader } }));
        Assert.Equal("Away Trade order cannot be modified", trader.Shown.Last());
        Assert.False(servers.Orders.TryTake(out _, 300));
    }

    [Fact]
    public void Cancel_buys_sends_a_cancel_for_each_open_buy_order_only()
    {
        Order Row(long id, string side, string status) => new() { QOrderID = id, Side = side, StatusDesc = status, Account = UIServers.Account, BoothID = UIServers.Booth, Symbol = "IBM" };
        var trader = new Trader();

        // As the Level II window passes them: the selected rows, the message box and its confirmation flag.
        Assert.Equal(OrderManagerResponse.OrderSuccessfull, OrderManager.Instance.PerformAction(new CommandInfo
        {
            Command = "CancelBuyOrder", Args = new object[] { new List<object> { Row(1, "1", "New"), Row(2, "2", "New"), Row(3, "1", "Filled"), Row(4, "1", "Partially Filled") }, trader, true }
        }));

        var cancels = new[] { Received(), Received() };
        Assert.Equal(new[] { 1L, 4L }, cancels.Select(cancel => cancel.GetValue<long>("QOrderID")));
        Assert.All(cancels, cancel => Assert.Equal((510, (int)'F', "trader12"), (cancel.GetValue<int>("MessageTag"), cancel.GetValue<int>("SubMessageTag"), cancel.GetValue<string>("OriginatingUserDesc"))));
        Assert.Equal("Do you want to cancel selected orders ?", trader.Shown.Single());
        Assert.False(servers.Orders.TryTake(out _, 300));
    }
}
