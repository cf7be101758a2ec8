/*
 * Describes one time-in-force option with name, value, short name and SeekInfo.
 */
namespace Client.LibBO.StaticData;

public class TimeInForce
{
    public string Name { get; set; }
    public string Value { get; set; }
    public string ShortName { get; set; }
    public long SeekInfo { get; set; }
}
