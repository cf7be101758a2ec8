namespace Client.LibBO.Transactional;

/// <summary>
/// One page of archived rows and the number of rows the whole filter matches.
/// </summary>
public class ArchiveData<T>
{
    public int TotalCount { get; set; }
    public List<T> Data { get; set; }
}
