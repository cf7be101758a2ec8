namespace Client.UI.Interfaces
{
    /// <summary>
    /// Pairs a fixed base title with a settable window title.
    /// </summary>
    public interface ISupportWindowTitle
    {
        public string BaseTitle { get;}
        public string WindowTitle { get; set; }
    }
}
