namespace Client.UI.Data
{
    /// <summary>
    /// A checkable context-menu entry and the object it stands for.
    /// </summary>
    public class CheckItemInfo
    {
        public object DataContext { get; set; }
        public string Caption { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// A control offered in the layout customization list.
    /// </summary>
    public class AvailableControlItem
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }
}
