namespace Client.UI.Data
{
    /// <summary>
    /// Why a grid operation is being run, such as a sort, filter, tab or data source change.
    /// </summary>
    public enum ENGridOperationReason
    {
        None,
        Initialized,
        DataSourceChange,
        TabChange,
        SortCriteriaChange,
        FilterCriteriaChange,
        EditValueChanged,
        UpdateRequired
    }
}
