namespace Client.UI.Data
{
    /// <summary>
    /// Actions a ticket can be asked to perform, such as adding a leg or clearing fields.
    /// </summary>
    public enum ENTicketOperations
    {
        None,
        AddOptionLeg,
        PopulateOptionContract,
        SymbolChanged,
        PopulateOrderFields,
        ClearFields
    }
}
