/*
 * Passes holiday requests straight to the provider registered as "MarketHolidaysProvider".
 */
using Client.LibBO.DTOs;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Services.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Services.Services
{
    public class MarketHolidaysService : IMarketHolidaysService
    {
        /// <summary>
        /// This is resolved when the instance is created, so the provider must already be
        /// registered by then.
        /// </summary>
        private readonly IMarketHolidaysProvider _provider = GlobalProvider.Instance.GetProvider<IMarketHolidaysProvider>("MarketHolidaysProvider");

        public Task<List<MarketHoliday>> GetMarketHolidaysAsync()
        {
            return _provider.GetMarketHolidaysAsync();
        }
    }
}
