namespace Client.UI.Data
{
    /// <summary>
    /// Operations a grid can be asked to perform: sorting, filtering, grouping and expanding or
    /// collapsing groups, realigning, scrolling and focusing a row. Clearing can cover all
    /// operations at once or one kind of them.
    /// </summary>
    public enum ENGridOperations
    {
        None,
        SortAsc,
        SortDesc,
        FilterRange,
        FilterBy,
        ApplyGrouping,
        ExpandAllGroups,
        ExpandFirstGroup,
        ExpandGroups,
        CollapseAllGroups,
        CollapseExceptFirst,
        RemoveGrouping,
        ReAlign,
        ScrollTo,
        ClearOperations,
        ClearSorting,
        ClearFiltering,
        ClearGrouping,
        FocusRow,
    }
}
