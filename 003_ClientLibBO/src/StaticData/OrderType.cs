/*
 * One order type option as name and value strings with SeekInfo.
 */
namespace Client.LibBO.StaticData;

public class OrderType
{
    public string Name { get; set; }
    public string Value { get; set; }
    public long SeekInfo { get; set; }
}
