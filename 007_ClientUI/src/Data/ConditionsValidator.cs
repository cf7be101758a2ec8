/*
 * Decides whether blotter toolbar items are shown or enabled by reading a positional argument
 * array: index 1 is the window type, 2 the action, and 3 and 4 carry an order, a selected-row
 * count or a visibility flag. Only the options order blotter is handled, and any argument shape
 * that does not match yields false. Callers reach it through one lazily created instance.
 */
using Client.LibBO.Transactional;
using Client.UI.Managers;
namespace Client.UI.Data
{
    public class ConditionsValidator
    {
        static ConditionsValidator _Instance;
        public static ConditionsValidator Instance
        {
            get { if (_Instance == null) _Instance = new ConditionsValidator(); return _Instance; }
        }
        ConditionsValidator() { }

        public bool BarItemVisibility(object[] args)
        {
            if (args != null && args.Length > 1 && args[1] as string is string windowType)
            {
                if (windowType == WindowSourceType.OptionsOrderBlotter.ToString() && args.Length >= 4 && args[2] as string is string action)
                {
                    bool isVisible = true;
                    // The optional fifth argument can hide the item; when it is missing or not a
                    // bool, visibility defaults to true.
                    if (args.Length >= 5 && args[4] is bool)
                        isVisible = (bool)args[4];

                    if (action.CompareTo(ENCommandType.PopulateOptionOrComplexTicketWindow.ToString()) == 0 && isVisible)
                    {
                        if (args[3] is Order order)
                        {
                            string windowName = "";
                            // Complex is checked first, so an order flagged both complex and
                            // option maps to the complex ticket window.
                            if (order.IsComplexTrade)
                                windowName = ENWindowName.ComplexOrderTicketWindow.ToString();
                            else if (order.IsOptionTrade)
                                windowName = ENWindowName.OptionTicketWindow.ToString();

                            // The item is shown only if the package permits the ticket window
                            // matching the order.
                            return PackageManager.Instance.CheckIsWindowAllowed(windowName);
                        }
                    }
                }
            }

            return false;
        }

        public bool BarItemEnable(object[] args)
        {
            if (args != null && args.Length > 1 && args[1] as string is string windowType)
            {
                // Unlike visibility, enabling requires exactly five arguments.
                if (windowType == WindowSourceType.OptionsOrderBlotter.ToString() && args.Length == 5 && args[2] as string is string action)
                {
                    if (action.CompareTo(ENCommandType.ReplaceOrder.ToString()) == 0)
                    {
                        // Replace is enabled only for a single selected row, so a count of 2
                        // returns false.
                        if (args[3] is int selectedRowCount && selectedRowCount == 1 && args[4] is Order order)
                        {
                            if (order.IsEvenComplex)
                                return false;
                            
                            return true;
                        }
                    }
                }
            }

            return false;
        }

    }
}
