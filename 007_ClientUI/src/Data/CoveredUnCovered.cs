namespace Client.UI.Data
{
    /// <summary>
    /// Covered flag whose members hold the char codes of '0' and '1', with zero meaning unset.
    /// </summary>
    public enum CoveredUnCovered
    {
        Null_Covered_UnCovered= 0,
        Covered = '0', 
        UnCovered = '1' 
    }
}
