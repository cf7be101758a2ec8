namespace Client.LibBO.Helper;

/// <summary>
/// Covered or uncovered codes as character codes ('0' = 48, '1' = 49); 0 means not given.
/// </summary>
public enum ENShortSaleType
{
    Null_Covered_UnCovered = 0,
    Covered = 48,
    UnCovered = 49
}
