/*
 * Names position sides with fixed codes; an unset value reads as SHORT, which is zero.
 */
namespace Client.LibBO.Transactional;
public enum ENPositionSide
{
    SHORT = 0,
    LONG = 1,
    FLAT = 2,
    NA = 3
}
