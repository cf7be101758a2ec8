/*
 * View model for a layout customization dialog. Users define custom FIX fields by name, tag, value
 * and editor type, and each new field is announced through the DevExpress Messenger. The list of
 * available controls is filled from ControlItemMessage Add messages. All messages travel on a
 * token made from UniqueKey's string form. OnLoad must run after ParentViewModel is set, because
 * it copies UniqueKey from the parent window view model and only then subscribes, and
 * FieldTypeChanged decides which default-value editor is shown.
 */
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Messages;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class LayoutCustomizationViewModel : ISupportParentViewModel
    {
        /// <summary>
        /// Captured at construction so that additions arriving through the messenger are queued
        /// onto this thread, whichever thread sent the message.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Fields added through this dialog. AddDynamicControl checks it for duplicate tags, and
        /// RemoveItem removes entries from it.
        /// </summary>
        private List<CustomFixFieldModel> _allControlsList;

        public LayoutCustomizationViewModel()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            FixFieldModel = new CustomFixFieldModel();
            _allControlsList = new List<CustomFixFieldModel>();
            AvailableControlsList = new ObservableCollection<AvailableControlItem>();
            ControlTypes = new ObservableCollection<ExpandoObject>();
            LoadControlTypes(this.ControlTypes);
        }

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox => null;

        public void OnLoad()
        {
            // If the parent is not a LayoutCustomizationWindowViewModel, UniqueKey stays unset and
            // nothing is subscribed.
            var vm = this.ParentViewModel as LayoutCustomizationWindowViewModel;
            if (vm != null)
            {
                UniqueKey = vm.UniqueKey;
                ListenToMessages();
            }
        }

        public virtual object ParentViewModel { get; set; }

        private void ListenToMessages()
        {
            // Unregistering first means repeated OnLoad calls leave exactly one handler.
            Messenger.Default.Unregister(this);
            Messenger.Default.Register<ControlItemMessage>(this, UniqueKey + "", message =>
            {
                switch (message.Action)
                {
                    case ActionArg.Add:
                        var control = new AvailableControlItem();
                        control.Name = message.Item;
                        control.IsDefault = false;
                        // A name that starts with "DEFAULT" or "Group" is flagged as a default, so
                        // "Group1" gives IsDefault true and "Price_44" gives false.
                        if (message.Item.StartsWith("DEFAULT") || message.Item.StartsWith("Group"))
                            control.IsDefault = true;
                        // BeginInvoke only queues the add, so the item appears after this handler
                        // has returned.
                        _dispatcher.BeginInvoke((Action)(() =>
                        {
                            this.AvailableControlsList.Add(control);
                        }));
                        break;
                }
            });
        }

        public virtual CustomFixFieldModel FixFieldModel { get; set; }
        public virtual ObservableCollection<AvailableControlItem> AvailableControlsList { get; set; }
        public virtual ObservableCollection<ExpandoObject> ControlTypes { get; set; }
        public virtual Guid UniqueKey { get; set; }

        public virtual bool IsTextEdit { get; set; } = true;
        public virtual bool IsSpinEdit { get; set; }
        public virtual bool IsCheckEdit { get; set; }
        public virtual bool IsDateEdit { get; set; }
        public virtual int SelectedControlIndex { get; set; }

        /// <summary>
        /// All four flags are cleared so that the switch in FieldTypeChanged leaves at most one of
        /// them set.
        /// </summary>
        void HideDefaultValueFields()
        {
            IsTextEdit = false;
            IsSpinEdit = false;
            IsCheckEdit = false;
            IsDateEdit = false;
        }
        public void FieldTypeChanged(EditValueChangedEventArgs e)
        {

            // A null new value leaves the flags and FixValue as they were.
            if (e.NewValue != null)
            {
                HideDefaultValueFields();
                // FixValue is reset so that a value entered for the previous editor type is not
                // carried over to the new one.
                FixFieldModel.FixValue = "";
                var val = (ControlType)e.NewValue;
                // A ControlType outside these four cases leaves every editor flag false.
                switch (val)
                {

                    case ControlType.TextBox:
                        IsTextEdit = true;
                        break;
                    case ControlType.SpinButton:
                        IsSpinEdit = true;
                        break;
                    case ControlType.CheckBox:
                        IsCheckEdit = true;
                        break;
                    case ControlType.DateTime:
                        IsDateEdit = true; break;
                }

            }
        }

        public void RemoveItem(ActionArg action)
        {
            // A negative index, such as when nothing is selected, makes this a no-op.
            if (SelectedControlIndex >= 0)
            {
                var item = AvailableControlsList[SelectedControlIndex];
                this.AvailableControlsList.RemoveAt(SelectedControlIndex);

                // Only Remove also drops the field from _allControlsList, matched by the key
                // FieldName + "_" + FixTag (for example "Price_44"). If nothing matches, Remove
                // gets null and the list is left as it was.
                if (action == ActionArg.Remove)
                {
                    _allControlsList.Remove(_allControlsList.FirstOrDefault(x => x.FieldName + "_" + x.FixTag == item.Name));
                }
                // The removed item's name is forwarded with the same action it was removed with.
                Messenger.Default.Send(new ControlItemMessage(item.Name, action), UniqueKey + "");
            }
        }
        public void AddDynamicControl()
        {
            // FixTag and FieldName must both be non-empty, while FixValue may be left empty.
            if (string.IsNullOrEmpty(FixFieldModel.FixTag) || string.IsNullOrEmpty(FixFieldModel.FieldName) || string.IsNullOrEmpty(FixFieldModel.FieldName))
            {
                MessageBox.ShowMessage("Please enter all the required fields", "Required Fields", MessageButton.OK, MessageIcon.Information);
                return;
            }
            // Duplicates are detected by FixTag alone, and only among the fields added in this
            // dialog.
            if (_allControlsList.Any(x => x.FixTag == FixFieldModel.FixTag))
            {
                MessageBox.ShowMessage("The Fix tag is already added", "Already Added", MessageButton.OK, MessageIcon.Information);
                return;
            }
            // The stored and sent record is a separate object from the form's edit model.
            var fixField = new CustomFixFieldModel()
            {
                FieldName = FixFieldModel.FieldName,
                FixTag = FixFieldModel.FixTag,
                FixValue = FixFieldModel.FixValue,
                FieldType = FixFieldModel.FieldType
            };
            _allControlsList.Add(fixField);
            Messenger.Default.Send(new DynamicControlItemMessage(fixField, ActionArg.Add), UniqueKey + "");

            ClearFields();
        }
        public void ClearFields()
        {
            // Assigning a new instance raises change notification through the POCO virtual
            // property, so the bound form resets.
            FixFieldModel = new CustomFixFieldModel();
        }
        /// <summary>
        /// Builds a dynamic item with DisplayMember and ValueMember members for a lookup bound to
        /// ControlTypes.
        /// </summary>
        void AddProperty(string val1, string Val2, ObservableCollection<ExpandoObject> list)
        {
            dynamic item = new ExpandoObject();
            item.DisplayMember = val1;
            item.ValueMember = Val2;

            list.Add(item);
        }

        /// <summary>
        /// Each entry pairs a label with the assembly-qualified type name of a DevExpress editor.
        /// </summary>
        void LoadControlTypes(ObservableCollection<ExpandoObject> list)
        {
            AddProperty("TextBox", typeof(TextEdit).AssemblyQualifiedName, list);
            AddProperty("SpinEdit", typeof(SpinEdit).AssemblyQualifiedName, list);
            AddProperty("CheckEdit", typeof(CheckEdit).AssemblyQualifiedName, list);
            AddProperty("DateEdit", typeof(DateEdit).AssemblyQualifiedName, list);
        }
    }
}
