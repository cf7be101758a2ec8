/*
 * Adds nested IEditableObject transactions to DevExpress BindableBase view models. The base class
 * counts BeginEdit calls and forwards BeginEdit, CancelEdit and EndEdit to child editable objects,
 * but only on the outermost begin and on the end or cancel that brings the count back to zero.
 * Init supplies the list of children. The generic class keeps its state in a struct, snapshots it
 * on the outermost BeginEdit and restores it on the final CancelEdit. UpdateValue writes without
 * notification during a transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DevExpress.Mvvm;

namespace Shared.WPF.Extensions;


public class EditableBindableBase : BindableBase, IEditableObject
{
    /// <summary>
    /// These are factories rather than instances, so each forward reaches whatever child object the
    /// getter returns at that moment; a null list means there are no children.
    /// </summary>
    protected List<Func<IEditableObject>> EditableObjects { get; set; }
    protected bool inTransaction;
    protected int transactionCount;

    public EditableBindableBase()
    {
    }

    public void Init(List<Func<IEditableObject>> editableObjects)
    {
        EditableObjects = editableObjects;
    }

    public virtual void BeginEdit()
    {
        if (!inTransaction)
        {
            EditableObjects?.ForEach(x => x().BeginEdit());
            inTransaction = true;
        }

        // Counted on every call, so BeginEdit twice followed by EndEdit once leaves the
        // transaction open with a count of 1.
        transactionCount++;
    }

    public virtual void CancelEdit()
    {
        if (inTransaction)
        {
            transactionCount--;
            if (transactionCount == 0)
            {
                EditableObjects?.ForEach(x => x().CancelEdit());
                inTransaction = false;
            }
        }
    }

    public virtual void EndEdit()
    {
        if (inTransaction)
        {
            transactionCount--;
            if (transactionCount == 0)
            {
                EditableObjects?.ForEach(x => x().EndEdit());
                inTransaction = false;
            }
        }
    }
}


public class EditableBindableBase<T> : EditableBindableBase where T : struct
{
    protected T currentData;
    protected T backupData;
    
    private Func<T> InitWithDefault { get; set; }
    
    public EditableBindableBase()
    {
        InitWithDefault = (() => new T());
    }
    
    public void Init(List<Func<IEditableObject>> editableObjects, Func<T> initWithdefault = null)
    {
        base.Init(editableObjects);
        InitWithDefault = initWithdefault ?? InitWithDefault;
        currentData = InitWithDefault!();
        backupData = InitWithDefault!();
    }

    public override void BeginEdit()
    {
        if (!inTransaction)
        {
            // Struct assignment copies the whole value, so later edits to currentData leave the
            // snapshot intact; nested BeginEdit calls keep the first snapshot.
            backupData = currentData;
        }
        base.BeginEdit();
    }
    
    public override void CancelEdit()
    {
        if (inTransaction)
        {
            base.CancelEdit();
            if (transactionCount == 0)
            {
                currentData = backupData;
                // An empty property name signals that every property changed, so bindings re-read
                // all values restored from the snapshot.
                RaisePropertyChanged("");
            }
        }
    }
    
    public override void EndEdit()
    {
        if (inTransaction)
        {
            base.EndEdit();
            if (transactionCount == 0)
            {
                backupData = new T();
                backupData = InitWithDefault!();
                RaisePropertyChanged("");
            }
        }
    }
    
    public void UpdateValue<TObj>(ref TObj storage, TObj value, [CallerMemberName] string propertyName = null)
    {
        // During an edit the value is stored without notification. Notification comes at EndEdit
        // or CancelEdit.
        if(inTransaction)
            storage = value;
        else
            SetValue(ref storage, value, propertyName);
    }
}
