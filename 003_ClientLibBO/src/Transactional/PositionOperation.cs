namespace Client.LibBO.Transactional;

/// <summary>
/// What a position message does to the position; live positions are those with 1 or 2.
/// </summary>
public enum PositionOperation
{
    Add = 1,
    Update = 2,
    Delete = 3
}
