/*
 * Plain settable record of a booth's ID, name and FirmID.
 */
namespace Client.LibBO.StaticData;

public class Booth
{
    public string BoothID { get; set; }
    public string FirmID { get; set; }
    public string BoothName { get; set; }
}
