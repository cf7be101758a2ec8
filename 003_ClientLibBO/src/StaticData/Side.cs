/*
 * Describes one order side with name, value, short and long descriptions, and SeekInfo.
 */
namespace Client.LibBO.StaticData;

public class Side
{
    public string Name { get; set; }
    public string Value { get; set; }
    public string ShortDesc { get; set; }
    public string LongDesc { get; set; }
    public long SeekInfo { get; set; }
}
