/*
 * Name and value pair for one top-performer category, with a SeekInfo number.
 */
namespace Client.LibBO.StaticData;

public class MarketTopPerfCatg
{
    public string Name { get; set; }
    public string Value { get; set; }
    public long SeekInfo { get; set; }
}
