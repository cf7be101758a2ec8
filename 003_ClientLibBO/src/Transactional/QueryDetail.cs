namespace Client.LibBO.Transactional;

/// <summary>
/// The query sent to the server; the first six members carry the names of the query request
/// message so they map onto it by name. InnerQuery chains a second request (positions with their
/// locates).
/// </summary>
public class QueryDetail
{
    public string JWTToken { get; set; }
    public string QueryKey { get; set; }
    public string Query { get; set; }
    public string Predicate { get; set; }
    public string Cache { get; set; }
    public int RequestType { get; set; }
    public List<string> MarketDataAggrements { get; set; }
    public QueryRequest InnerQuery { get; set; }
}
