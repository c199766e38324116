/*
 * Labels of the resolution states of a to-do task (ToDoTask.ResolutionType as the server stores it;
 * NONE or empty means still active).
 */
namespace EBooking
{
    public static class ToDoTaskResolution
    {
        public const string RESOLUTION_ACTIVE_LABEL = "Aktivní";
        public const string RESOLUTION_ACTIVE_LABEL_SHORT = "Akt.";
        public const string RESOLUTION_DONE_MANUAL_LABEL = "Splněno ručně";
        public const string RESOLUTION_DONE_AUTO_LABEL = "Splněno objednáním";
        public const string RESOLUTION_DATE_PASSED_LABEL = "Prošlý termín";
        public const string RESOLUTION_DELETED_LABEL = "Smazáno";

        public static string ToDoTaskResolutionToResoultionLabel(string resolutionType)
        {
            switch (resolutionType)
            {
                case null:
                case "":
                case EbookingContract.ToDoTask.NONE:
                    return RESOLUTION_ACTIVE_LABEL;
                case EbookingContract.ToDoTask.DONE_MANUAL:
                    return RESOLUTION_DONE_MANUAL_LABEL;
                case EbookingContract.ToDoTask.DONE_AUTO:
                    return RESOLUTION_DONE_AUTO_LABEL;
                case EbookingContract.ToDoTask.DATE_PASSED:
                    return RESOLUTION_DATE_PASSED_LABEL;
                case EbookingContract.ToDoTask.DELETED:
                    return RESOLUTION_DELETED_LABEL;
                default:
                    return resolutionType;
            }
        }
    }
}
