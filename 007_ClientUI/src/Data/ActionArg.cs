/*
 * Kinds of change applied to a data set; ClearAddUpdate has the explicit value 3.
 */
namespace Client.UI.Data
{
    public enum ActionArg
    {
        Add = 0,
        Modify = 1,
        Remove = 2,
        ClearAddUpdate = 3
    }
}
