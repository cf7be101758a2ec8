namespace Client.UI.Data
{
    /// <summary>
    /// Which bar item property a validation controls: its visibility or its enabled state.
    /// </summary>
    public enum ENValidationType
    {
        None,
        BarItemVisibility,
        BarItemEnable
    }

}
