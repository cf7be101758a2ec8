namespace Client.UI.Settings
{
    /// <summary>
    /// The fee and commission window has no own settings fields; its font and text format are
    /// child settings.
    /// </summary>
    public struct FeeAndCommissionWindowSettingData
    {
    }
}
