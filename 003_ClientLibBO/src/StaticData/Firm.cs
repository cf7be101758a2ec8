/*
 * Plain record pairing a FirmID with an IMID, without change notification.
 */
namespace Client.LibBO.StaticData;

public class Firm
{
    public string FirmID { get; set; }
    public string IMID { get; set; }
}
