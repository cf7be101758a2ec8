/*
 * Holds a symbol search result read from JSON fields "symbols" and "search_time", plus a
 * per-symbol detail record whose strings start empty.
 */
using System.Text.Json.Serialization;

namespace Client.LibBO.DTOs;

public class SymbolLookup
{
    [JsonPropertyName("symbols")]
    public List<string> Symbols { get; set; }
    /// <summary>
    /// Nullable, so an absent search_time stays null instead of becoming zero.
    /// </summary>
    [JsonPropertyName("search_time")]
    public double? SearchTime { get; set; }
}

public class SymbolLookupDetail
{
    public string SymbolTitle { get; set; } = "";
    public string SymbolDescription { get; set; } = "";
    public string Exchange { get; set; } = "";
    public string SymbolFull { get; set; } = "";
}
