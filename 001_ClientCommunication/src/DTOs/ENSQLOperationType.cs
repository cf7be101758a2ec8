namespace Client.Communication.DTOs;

/// <summary>
/// Request types of the position service (QueryRequestDTO.RequestType).
/// </summary>
public static class ENSQLOperationType
{
    public const int SAVE_OR_UPDATE = 1;
}
