/*
 * Links a trader's username and booth to an account, with a record id and SeekInfo.
 */
namespace Client.LibBO.StaticData;

public class TraderAccountRelationWith
{
    public string Username { get; set; }
    public string BoothID { get; set; }
    public string Account { get; set; }
    public string RecordID { get; set; }
    public long SeekInfo { get; set; }
}
