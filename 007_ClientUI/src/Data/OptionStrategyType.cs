/*
 * Named option strategies, with Custom as zero and every other member numbered implicitly in
 * declaration order. Members are grouped by strategy family, each with buy and sell variants.
 */
namespace Client.UI.Data
{
    public enum OptionStrategyType
    {
        Custom = 0,

        BuyButterflyPut,
        SellButterflyPut,
        BuyButterflyCall,
        SellButterflyCall,

        BuyCoveredCall,
        SellCoveredCall,
        BuyMarriedPut,
        SellMarriedPut,

        BuyIronCondorPut,
        BuyIronCondorCall,
        SellIronCondorPut,
        SellIronCondorCall,

        BuyCondorPut,
        SellCondorPut,
        BuyCondorCall,
        SellCondorCall,

        BuyStraddleCall,
        SellStraddleCall,
        BuyStraddlePut,
        SellStraddlePut,

        BuyVerticalPut,
        SellVerticalPut,

        BuyCalendarCall,
        SellCalendarCall,
        BuyCalendarPut,
        SellCalendarPut,

        BuyIronButterflyPut,
        BuyIronButterflyCall,
        SellIronButterflyPut,
        SellIronButterflyCall,

        BuyStranglePut,
        BuyStrangleCall,
        SellStranglePut,
        SellStrangleCall,

        /// <summary>
        /// The vertical call pair sits last, apart from the vertical put pair. Inserting a member
        /// anywhere above it shifts the numeric value of every later member.
        /// </summary>
        BuyVerticalCall,
        SellVerticalCall
    }
}
