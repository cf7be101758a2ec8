/*
 * Read-only entry settings that a view model exposes to order entry controls: ticket settings,
 * display, modify and side flags, and a subject that signals requests to clear fields.
 */
using Client.UI.Settings;

using System.Reactive.Subjects;

namespace Client.UI.Data
{
    public interface IEntryConfigurationAwareViewModel
    {
        public TicketSettings TicketSettings { get; }
        public bool IsShowSymbolAndText { get; }
        public bool IsModify { get; }
        public bool ForceSide { get; }
        public Subject<bool> RequestClearFields { get; }
        public bool IsConfirmationMessageboxAllowed { get; }
    }
}
