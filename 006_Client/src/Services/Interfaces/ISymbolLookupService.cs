/*
 * Contract for asynchronously finding symbol details that match a typed hint.
 */
using Client.LibBO.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Services.Interfaces
{
    public interface ISymbolLookupService
    {
        Task<List<SymbolLookupDetail>> GetMatchedSymbolsAsync(string symbolHint);
    }
}
