/*
 * Provider that asynchronously returns the market holidays as a list of MarketHoliday entries.
 */
using Client.LibBO.DTOs;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Client.Providers.Interfaces
{
    public interface IMarketHolidaysProvider : IProvider
    {
        Task<List<MarketHoliday>> GetMarketHolidaysAsync();
    }
}
