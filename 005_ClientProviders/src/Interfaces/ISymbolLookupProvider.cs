/*
 * Provider that asynchronously returns symbol lookup details matching a partial symbol hint.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.LibBO.DTOs;

namespace Client.Providers.Interfaces
{
    public interface ISymbolLookupProvider : IProvider
    {
        public Task<List<SymbolLookupDetail>> GetMatchedSymbolsAsync(string symbolHint);
    }
}
