/*
 * Combines a role value with nested position and window permissions, both null until assigned.
 */
namespace Client.LibBO.StaticData;

public class Role
{
    public long SeekInfo { get; set; }
    public string Value { get; set; }
    public PositionOperations PositionOperations { get; set; }
    public WindowRole WindowRole { get; set; }
}
