namespace Client.UI.Managers
{
    using System;
    using System.Windows;

    /// <summary>
    /// Window creation event args.
    /// </summary>
    public class WindowCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the window.
        /// </summary>
        public Window Window { get; set; }
    }
}
