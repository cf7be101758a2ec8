namespace Client.UI.Data
{
    /// <summary>
    /// Execution report kinds with fixed, non-contiguous codes; 3, 6 and 7 have no member.
    /// </summary>
    public enum ENExecType
    {
        OrderCreationAcceptance = 0,
        PartialFill = 1,
        Filled = 2,
        OrderCancellationAcceptance = 4,
        OrderModificationAcceptance = 5,
        Execution = 8
    }
}
