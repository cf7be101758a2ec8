/*
 * Keeps the grid's built-in strings but replaces the message for an uncaptioned record with
 * spaces.
 */
using DevExpress.Xpf.Grid;

namespace Client.UI.ViewModels
{
    public class GridControlLocalizerEx : GridControlLocalizer
    {
        protected override void PopulateStringTable()
        {
            base.PopulateStringTable();
            AddString(GridControlStringId.GridRecordWithoutCaptionMessage, "   ");
        }
    }
}
