/*
 * Carries one market holiday date as a plain settable value.
 */
namespace Client.LibBO.DTOs;

public class MarketHoliday
{
    public DateTime holiday_dt { get; set; }
}
