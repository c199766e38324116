/*
 * Holds the full selectable activity lists for the general, ChDate and Storno SMS selections, each
 * readable and replaceable.
 */
namespace EBooking.UserControlsModels
{
    public interface IMultiselectComboActivitiesModelParent
    {
        SelectableObject[] SmsForChDateSelectedActivitiesAllItems { get; set; }

        SelectableObject[] SmsForStornoSelectedActivitiesAllItems { get; set; }

        SelectableObject[] SmsSelectedActivitiesAllItems { get; set; }
    }
}
