/*
 * Holds the full list of selectable free time blocks for a multiselect combo.
 */
namespace EBooking.UserControlsModels
{
    public interface IMultiselectComboFreeTimeBlocksModelParent
    {
        SelectableObject[] SelectedFreeTimeBlocksAllItems { get; set; }
    }
}
