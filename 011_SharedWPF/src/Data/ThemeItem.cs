using System;

namespace Shared.WPF.Data
{
    /// <summary>
    /// One entry of the theme list that ThemeService publishes.
    /// </summary>
    public class ThemeItem
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public Uri ImagePath { get; set; }
    }
}
