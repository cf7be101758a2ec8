/*
 * Forwards symbol lookups to the provider registered as "SymbolLookupProvider", without filtering
 * or checking the hint.
 */
using Client.LibBO.DTOs;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Services.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Services.Services
{
    public class SymbolLookupService : ISymbolLookupService
    {
        private readonly ISymbolLookupProvider _provider = GlobalProvider.Instance.GetProvider<ISymbolLookupProvider>("SymbolLookupProvider");

        public Task<List<SymbolLookupDetail>> GetMatchedSymbolsAsync(string symbolHint)
        {
            // The hint reaches the provider unchanged, including when it is null or empty.
            return _provider.GetMatchedSymbolsAsync(symbolHint);
        }
    }
}
