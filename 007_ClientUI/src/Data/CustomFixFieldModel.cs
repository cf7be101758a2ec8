/*
 * Bindable description of one editable field: its FixTag, FieldName, current FixValue, editor
 * ControlType and mask settings. Each setter goes through BindableBase.SetValue, which raises
 * PropertyChanged only when the new value differs from the stored one.
 */
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    public class CustomFixFieldModel : BindableBase
    {
        private string _fixTag;
        public string FixTag 
        { 
            get { return _fixTag; } 
            set { SetValue(ref _fixTag, value); } 
        }

        private string _fieldName;
        public string FieldName
        {
            get { return _fieldName; }
            set { SetValue(ref _fieldName, value); }
        }

        private string _fixValue;
        public string FixValue
        {
            get { return _fixValue; }
            set { SetValue(ref _fixValue, value); }
        }

        private ControlType _fieldType;
        public ControlType FieldType
        {
            get { return _fieldType; }
            set { SetValue(ref _fieldType, value); }
        }

        private ControlProperties _properties;
        public ControlProperties Properties
        {
            get { return _properties; }
            set { SetValue(ref _properties, value); }
        }
    }
    /// <summary>
    /// Plain settings holder with no change notification: editing Mask or MaskUseAsDisplayFormat in
    /// place tells no one, so assign a new ControlProperties to Properties to notify bindings.
    /// </summary>
    public class ControlProperties 
    {
        public string Mask { get; set; }
        public bool MaskUseAsDisplayFormat { get; set; }
    }
}
