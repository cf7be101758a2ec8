namespace Client.UI.Settings
{
    /// <summary>
    ///     FlyoutTarget element, can be Window or ReferenceElement
    /// </summary>
    public enum FlyoutTarget
    {
        /// <summary>
        ///     Window element
        /// </summary>
        Window,

        /// <summary>
        ///     ReferenceElement element
        /// </summary>
        ReferenceElement
    }
}
