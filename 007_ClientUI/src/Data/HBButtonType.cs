namespace Client.UI.Data
{
    /// <summary>
    /// Caption constants for the two HBButtonType kinds: new order and modify.
    /// </summary>
    public struct HBButtonType
    {
        public const string NewHB = "New Order";
        public const string ModHB = "Modify";
    }
}
