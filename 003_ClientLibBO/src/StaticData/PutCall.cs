/*
 * Name and value pair for a put or call choice, plus SeekInfo.
 */
namespace Client.LibBO.StaticData;

public class PutCall
{
    public string Name { get; set; }
    public string Value { get; set; }
    public long SeekInfo { get; set; }
}
