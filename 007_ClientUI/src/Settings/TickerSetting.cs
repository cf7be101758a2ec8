/*
 * Wraps a single PositionTickerSettings child, created in the constructor and stored through
 * GetValue and SetValue; it has no data struct of its own.
 */
#region Using Directives

using System.ComponentModel.DataAnnotations;
using Client.Global.Helper;

#endregion

namespace Client.UI.Settings;

public class TickerSetting : EditableBindableBase
{
    public TickerSetting()
    {
        PosTickerSettings = new PositionTickerSettings();
    }

    public PositionTickerSettings PosTickerSettings
    {
        get => GetValue<PositionTickerSettings>(nameof(PosTickerSettings));
        set => SetValue(value);
    }
}
