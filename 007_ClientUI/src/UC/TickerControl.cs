using System.Windows.Controls;
using System.Windows.Media;

namespace Client.UC
{
    /// <summary>
    /// A position ticker cell: the colours of its symbol and of its profit-or-loss text, on a
    /// background that tells long from short.
    /// </summary>
    public class TickerControl : UserControl
    {
        public Brush SymbolColor { get; set; }
        public Brush SymbAttributeColor { get; set; }
        public Brush TickerBackGround { get => Background; set => Background = value; }
    }
}
