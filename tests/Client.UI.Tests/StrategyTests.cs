/*
 * Checks that each option-strategy builder's CheckStrategy recognises exactly its own leg
 * patterns. Leg turns compact text into a complex order. Detect splits a comma list into legs,
 * optionally adds an equity leg, and asks every builder, keeping only answers that are an
 * OptionStrategyType. The test expects one answer per strategy and none for near misses.
 */
using Client.UI.Data;
using Client.UI.Strategies;

namespace Client.UI.Tests;

// Which option strategy the legs of a complex ticket form, as StrategyDetective asks every builder (its own scan of
// the assembly's types meets the WPF ones here, so the builders are asked directly). Building a strategy reads the
// ticket settings, which need WPF.
public class StrategyTests
{
    /// <summary>
    /// One instance of each of the eleven builders, shared by every Detect call.
    /// </summary>
    private static readonly OptionStrategyBuilderBase[] Builders =
    {
        new ButterflyStrategyBuilder(), new CalendarStrategyBuilder(), new CallSpreadStrategyBuilder(), new CondorStrategyBuilder(), new CoveredCallStrategyBuilder(),
        new IronButterflyStrategyBuilder(), new IronCondorStrategyBuilder(), new MarriedPutStrategyBuilder(), new PutSpreadStrategyBuilder(), new StraddleStrategyBuilder(),
        new StrangleStrategyBuilder()
    };

    // "1O 150 Call" or "2O 150 Put x2 +7" (ratio, and days of expiry after the first one).
    private static ComplexOrder Leg(string leg)
    {
        // Tokens 0 to 2 are side code, strike and put/call; any later tokens are optional extras.
        var parts = leg.Split(' ');
        // For "2O 150 Put x2 +7" the extras are ["x2","+7"], which gives a ratio of 2 and an
        // expiry of 2030-01-25. Several "+" tokens add up, and two "x" tokens make Single throw.
        var extra = parts.Skip(3).ToList();
        return new ComplexOrder
        {
            LegInfo = new ComplexLegData
            {
                SideOpenClose = parts[0], StrikePrice = decimal.Parse(parts[1]), PutOrCall = parts[2], ExpiryDate = new DateTime(2030, 1, 18).AddDays(extra.Where(x => x[0] == '+').Sum(x => int.Parse(x))),
                Ratio = extra.Where(x => x[0] == 'x').Select(x => int.Parse(x[1..])).DefaultIfEmpty(1).Single()
            }
        };
    }

    private static IEnumerable<OptionStrategyType> Detect(string legs, string equitySide = null)
    {
        var equityLeg = equitySide == null ? null : new ComplexLegData { Side = equitySide, Ratio = 100, IsEquityLeg = true };
        // The legs are parsed again for each builder, so builders never share one list.
        return Builders.Select(builder => builder.CheckStrategy(legs.Split(", ").Select(Leg).ToList(), equityLeg)).OfType<OptionStrategyType>();
    }

    [Fact]
    public void Each_strategy_is_recognised_by_one_builder_only_and_near_misses_by_none()
    {
        Assert.Equal(OptionStrategyType.BuyVerticalCall, Detect("1O 150 Call, 2O 160 Call").Single());
        Assert.Equal(OptionStrategyType.SellVerticalPut, Detect("2O 160 Put, 1O 150 Put").Single());
        Assert.Equal(OptionStrategyType.BuyStraddleCall, Detect("1O 150 Call, 1O 150 Put").Single());
        // Put/call is given as the codes "1" and "0" instead of names.
        Assert.Equal(OptionStrategyType.SellStrangleCall, Detect("2O 160 1, 2O 150 0").Single());
        Assert.Equal(OptionStrategyType.BuyCalendarPut, Detect("2O 150 Put, 1O 150 Put +28").Single());
        Assert.Equal(OptionStrategyType.BuyButterflyCall, Detect("1O 140 Call, 2O 150 Call x2, 1O 160 Call").Single());
        Assert.Equal(OptionStrategyType.SellCondorPut, Detect("2O 140 Put, 1O 150 Put, 1O 160 Put, 2O 170 Put").Single());
        Assert.Equal(OptionStrategyType.BuyIronCondorCall, Detect("1O 140 Put, 2O 150 Put, 2O 160 Call, 1O 170 Call").Single());
        Assert.Equal(OptionStrategyType.BuyIronButterflyCall, Detect("1O 140 Call, 2O 150 Call, 2O 150 Put, 1O 160 Put").Single());
        Assert.Equal(OptionStrategyType.BuyCoveredCall, Detect("2O 150 Call", "1").Single());
        Assert.Equal(OptionStrategyType.SellMarriedPut, Detect("2O 150 Put", "Sell").Single());

        // These are the vertical call legs with their strikes swapped.
        Assert.Empty(Detect("1O 160 Call, 2O 150 Call"));
        // These are the same vertical legs, but their expiries are a week apart.
        Assert.Empty(Detect("1O 150 Call, 2O 160 Call +7"));
        // This is a calendar whose strikes differ.
        Assert.Empty(Detect("2O 150 Call, 1O 160 Call +7"));
        // The butterfly wings are unequal here: 10 below the body and 20 above.
        Assert.Empty(Detect("1O 140 Call, 2O 150 Call x2, 1O 170 Call"));
        // Equity side "5" matches no builder, whereas "1" and "Sell" do.
        Assert.Empty(Detect("1O 150 Call", "5"));
    }
}
