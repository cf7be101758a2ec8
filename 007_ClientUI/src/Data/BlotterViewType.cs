namespace Client.UI.Data
{
    /// <summary>
    /// Identifies which order blotter view is shown, for equity and option orders, with None as
    /// zero.
    /// </summary>
    public enum BlotterViewType
    {
        None = 0,
        OrderBlotter = 1,
        UnknowOrderBlotter = 2,
        FilteredOrderBlotter = 3,
        OrderBlotterPersisted = 4,
        OptionOrderBlotter = 5,
        OptionOrderBlotterPersisted = 6,
        FilteredOptionOrderBlotter = 7
    }
}
