/*
 * Identifies one server by id and name, with a SeekInfo number.
 */
namespace Client.LibBO.StaticData;

public class ServerDetails
{
    public string ServerID { get; set; }
    public string ServerName { get; set; }
    public long SeekInfo { get; set; }
}
