namespace Client.LibBO.Transactional;

/// <summary>
/// A query for a provider: which provider answers it, the query type and the query itself.
/// </summary>
public class QueryRequest
{
    public string Provider { get; set; }
    public int QueryType { get; set; }
    public QueryDetail QueryObject { get; set; }
}
