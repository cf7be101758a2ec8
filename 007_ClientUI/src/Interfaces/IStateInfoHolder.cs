using System.Dynamic;

namespace Client.UI.Interfaces
{
    /// <summary>
    /// Named holder that gets and sets its state as an ExpandoObject and registers child holders.
    /// </summary>
    public interface IStateInfoHolder
    {
        string Name { get; set; }
        ExpandoObject GetState();
        void SetState(ExpandoObject state);
        void RegisterState(IStateInfoHolder child);
    }
}
