/*
 * Holds the quick-entry settings: one confirmation flag kept in a QuickEntrySettingsData struct,
 * which defaults to true, and a TicketSettings object registered with Init as the only child
 * accessor.
 */
using Client.Global.Helper;
using Entity;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Client.UI.Settings
{
    public struct QuickEntrySettingsData
    {
        public Boolean IsConfirmationMessageboxAllowed;
        public static QuickEntrySettingsData NewItem()
        {
            return new QuickEntrySettingsData() { IsConfirmationMessageboxAllowed = true };
        }
    }

    public class QuickEntrySettings : EditableBindableBase<QuickEntrySettingsData>
    {
        public QuickEntrySettings()
        {
            TicketSettings = new TicketSettings();
            // The lambda reads TicketSettings by name when it is called, so a replacement assigned
            // later through the setter is what the accessor returns.
            Init(
                new List<Func<IEditableObject>>() { () => GetValue<TicketSettings>(nameof(TicketSettings)) },
                QuickEntrySettingsData.NewItem);
        }

        public TicketSettings TicketSettings
        {
            get { return GetValue<TicketSettings>(nameof(TicketSettings)); }
            set { SetValue(value, nameof(TicketSettings)); }
        }

        public Boolean IsConfirmationMessageboxAllowed
        {
            get { return currentData.IsConfirmationMessageboxAllowed; }
            // Passes the struct field by ref so UpdateValue writes it inside currentData directly.
            set { UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value, nameof(IsConfirmationMessageboxAllowed)); }
        }
    }
}
