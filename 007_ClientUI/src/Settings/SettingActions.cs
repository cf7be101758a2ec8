/*
 * Filters a double-click action name against window and permission checks from PackageManager,
 * returning either the name unchanged or "NoAction". The single method finds which window an
 * action opens and asks whether that window is allowed. For order-entry actions it also asks
 * whether the window identified by windowKey grants order creation or modify/cancel.
 */
#region Using Directives

using Client.UI.Managers;

#endregion

namespace Client.UI.Settings;

public static class SettingActions
{
    /// <summary>
    /// A null or empty value or windowKey yields "NoAction". Names not listed in the switch pass
    /// through unchanged without any check, so a new action name stays enabled until it gets its
    /// own case.
    /// </summary>
    public static string CheckDoubleClickEvent(string value, string windowKey)
    {
        if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(windowKey))
            return "NoAction";

        bool isIndividualWindowAllowed = true;

        switch (value)
        {
            case "PopulateL2":
            case "ModifyL2":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("LevelIIWindow");
                break;
            case "PopulateOE":
            case "PopulateQOE":
            case "OpenOptionQOE":
                // Because of &&, WindowPermissionIsEnable runs only when the ticket window is
                // allowed. For example, "PopulateOE" with TicketWindow allowed but
                // IsOrderCreationAllowed off for windowKey returns "NoAction".
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("TicketWindow") && PackageManager.Instance.WindowPermissionIsEnable(windowKey, "IsOrderCreationAllowed");
                break;
            case "ModifyOE":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("TicketWindow") && PackageManager.Instance.WindowPermissionIsEnable(windowKey, "IsModifyCancelAllowed");
                break;
            case "PopulateChart":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("ChartWindow");
                break;
            case "OpenPosition":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("PositionScreen");
                break;
            case "PopulateOptionTicket":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("OptionTicketWindow") && PackageManager.Instance.WindowPermissionIsEnable(windowKey, "IsOrderCreationAllowed");
                break;
            case "PopulateOptionOrComplexTicketWindow" :
                // Either the option or the complex ticket window is enough, but order-creation
                // permission is still required on top of it.
                isIndividualWindowAllowed = (PackageManager.Instance.CheckIsWindowAllowed("OptionTicketWindow") || PackageManager.Instance.CheckIsWindowAllowed("ComplexTicketWindow")) && PackageManager.Instance.WindowPermissionIsEnable(windowKey, "IsOrderCreationAllowed");
                break;
            case "ModifyOptionOE":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("OptionTicketWindow") && PackageManager.Instance.WindowPermissionIsEnable(windowKey, "IsModifyCancelAllowed");
                break;
            case "AddLegToComplex":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("ComplexTicketWindow") && PackageManager.Instance.WindowPermissionIsEnable(windowKey, "IsOrderCreationAllowed");
                break;
            case "OpenOrder":
                isIndividualWindowAllowed = PackageManager.Instance.CheckIsWindowAllowed("BlotterWindow");
                break;
            case "PopulateFlyoutOptQOE" :
            case "PopulateFlyoutQOE" :
                // Both flyout actions always become "NoAction", whatever the package allows.
                isIndividualWindowAllowed = false;
                break;
            default:
                // Unlisted actions return here and skip the permission check below.
                return value;
        }

        if (!isIndividualWindowAllowed)
        {
            return "NoAction";
        }

        return value;
    }
}
