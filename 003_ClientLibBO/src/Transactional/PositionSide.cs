namespace Client.LibBO.Transactional;

/// <summary>
/// A position's side as held: a long (bought) position or a short (sold) one, with the numbers of
/// ENPositionSide.
/// </summary>
public enum PositionSide
{
    TradingSell = ENPositionSide.SHORT,
    TradingBuy = ENPositionSide.LONG
}
