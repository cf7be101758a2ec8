/*
 * Internal contract for ticket view models that hold gettable and settable font settings.
 */
using Client.UI.Settings;

namespace Client.UI.Data
{
    internal interface ITicketFontSetting
    {
        public FontSettings FontSettings { get; set; }
    }
}
