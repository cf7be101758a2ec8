/*
 * Flags saying which position actions, including firm positions, are permitted.
 */
namespace Client.LibBO.StaticData;
public class PositionOperations
{
    public bool Create { get; set; }
    public bool Modify { get; set; }
    public bool Delete { get; set; }
    public bool IsFirmPositionAllowed { get; set; }
}
