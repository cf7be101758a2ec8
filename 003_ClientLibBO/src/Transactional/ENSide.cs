/*
 * SellLong and SellShort alias Sell and Short; an unset value is 0, matching no member.
 */
namespace Client.LibBO.Transactional;

public enum ENSide
{
    Buy = 49,
    Sell = 50,
    Short = 53,
    SellLong = Sell,
    SellShort = Short
}
