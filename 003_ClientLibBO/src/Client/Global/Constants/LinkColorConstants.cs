namespace Client.Global.Constants;

/// <summary>
/// The window-link colours as the colour picker writes them (#AARRGGBB); the transparent one
/// means not linked.
/// </summary>
public static class LinkColorConstants
{
    public const string WindowLink_NoColor = "#00FFFFFF";
    public const string WindowLink_White = "#FFFFFFFF";
    public const string WindowLink_Maroon = "#FF800000";
    public const string WindowLink_Red = "#FFFF0000";
    public const string WindowLink_Orange = "#FFFFA500";
    public const string WindowLink_Yellow = "#FFFFFF00";
    public const string WindowLink_Green = "#FF008000";
    public const string WindowLink_Silver = "#FFC0C0C0";
    public const string WindowLink_Blue = "#FF0000FF";
    public const string WindowLink_Aqua = "#FF00FFFF";
}
