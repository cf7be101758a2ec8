/*
 * Holds the fee and commission window settings, which consist only of two child objects: a window
 * font and a text formatter. Both are created before Init, whose lambdas fetch them by property
 * name.
 */
using Client.Global.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Settings
{
    public class FeeAndCommissionSetting : EditableBindableBase<FeeAndCommissionWindowSettingData>
    {
        public FeeAndCommissionSetting()                                        
        {
            Textformat = new TextFormatter();
            WindowFontSettings = new FontSettings();
            // No default-value factory is passed, because this class keeps no values of its own in
            // a record.
            Init(new List<Func<IEditableObject>>
            {
                () => GetValue<FontSettings>(nameof(WindowFontSettings)),
                () => GetValue<TextFormatter>(nameof(Textformat))
            }, null);
        }

        /// <summary>
        /// Only the font is reset; Textformat keeps its current state.
        /// </summary>
        public void ResetDefaultValue()
        {
            WindowFontSettings.SetDefaultValue();
        }

        public FontSettings WindowFontSettings
        {
            get { return GetValue<FontSettings>(); }
            set { SetValue(value); }
        }
        public TextFormatter Textformat
        {
            get { return GetValue<TextFormatter>(); }
            set { SetValue(value); }
        }

    }
}
