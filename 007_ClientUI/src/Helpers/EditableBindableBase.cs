namespace Client.Global.Helper
{
    /// <summary>
    /// The settings classes' base under the name they import; the editing logic is the shared
    /// library's. Their XML type names would be the shared library's too, which the XmlSerializer that saves the
    /// settings refuses, so they have none.
    /// </summary>
    [System.Xml.Serialization.XmlType(AnonymousType = true)]
    public class EditableBindableBase : Shared.WPF.Extensions.EditableBindableBase
    {
    }

    [System.Xml.Serialization.XmlType(AnonymousType = true)]
    public class EditableBindableBase<T> : Shared.WPF.Extensions.EditableBindableBase<T> where T : struct
    {
    }
}
