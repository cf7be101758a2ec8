using Client.UI.Settings;

namespace Client.UI.CustomEvents
{
    /// <summary>
    /// Process-wide notice that a market ticker's settings were saved; the flag tells whether
    /// only display values (colours) changed.
    /// </summary>
    public class MktTickerChangeEvent
    {
        public delegate void MktTickerChangeddelegate(MktTickerSettings mktTicker, bool isColorChange);

        public static MktTickerChangeEvent Instance { get; } = new MktTickerChangeEvent();

        public event MktTickerChangeddelegate MktTickerChangedEvent;

        public void RaiseEvent(MktTickerSettings mktTicker, bool isColorChange) => MktTickerChangedEvent?.Invoke(mktTicker, isColorChange);
    }
}
