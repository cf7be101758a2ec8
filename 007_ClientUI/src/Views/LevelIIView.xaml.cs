using Client.UI.Managers;

namespace Client.UI.Views
{
    /// <summary>
    /// Level II book with its quote line, hot-button panels, linked time and sales and the quick
    /// entry ticket; LevelIIWindow hosts it under the name "level2View".
    /// </summary>
    public partial class LevelIIView
    {
        public LevelIIView()
        {
            InitializeComponent();
            // Order hot keys pressed in the book fill its ticket (ActionManager's "LevelIIView" key type).
            InputBindings.AddRange(HotkeyManager.Instance.GetOrderHotKeys(nameof(LevelIIView), DataContext));
        }
    }
}
