/*
 * Contract for asynchronously fetching the list of market holidays.
 */
using Client.LibBO.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Services.Interfaces
{
    public interface IMarketHolidaysService
    {
        Task<List<MarketHoliday>> GetMarketHolidaysAsync();
    }
}
