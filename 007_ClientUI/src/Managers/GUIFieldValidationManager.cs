/*
 * Holds shared format strings and a symbol pattern for checking and showing UI fields, reached
 * through the lazily created Instance.
 */
using Client.MktLibBO;
using System;

namespace Client.UI.Managers
{
    public class GUIFieldValidationManager
    {
        private static GUIFieldValidationManager guiFieldValidationManager;


        private static object _lock = new object();
        public static GUIFieldValidationManager Instance
        {
            get
            {
                if (guiFieldValidationManager == null)
                {
                    lock (_lock)
                    {
                        if (guiFieldValidationManager == null)
                        {
                            guiFieldValidationManager = new GUIFieldValidationManager();
                        }
                    }
                }
                return guiFieldValidationManager;
            }
        }

        /// <summary>
        /// One to nine uppercase letters or digits, then an optional dot part of up to nine and an
        /// optional dash part of up to four, as in ABC.D-W1; the pattern has no anchors of its own.
        /// </summary>
        public string SymbolMaskWithoutIndexSymbol { get; private set; } = "[A-Z0-9]{1,9}(\\.[A-Z0-9]{1,9})?(-[A-Z0-9]{1,4})?";
        public string DateUSFormat { get; private set; } = "d";
        public string Price4DecimalPlaces { get; private set; } = "n4";
        public Lazy<string> QuantityFormatRegardlessOfPermission = new Lazy<string>(() => { return "###,###,##0.######"; });
        /// <summary>
        /// Evaluated once on first read and kept in static quantityFormat, so the TicketWindow
        /// permission is checked only once: fractional orders get up to six decimals, otherwise
        /// whole numbers, so 1234.7 shows as 1,235.
        /// </summary>
        public Lazy<string> QuantityFormatBasedOnPermission = new Lazy<string>(() => {
            if (string.IsNullOrEmpty(quantityFormat))
            {
                quantityFormat = PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed") ? "###,###,##0.######" : "###,###,##0";
            }
            return quantityFormat;
        });
        private static string quantityFormat = string.Empty;

        public GUIFieldValidationManager()
        {


        }


    }
}
