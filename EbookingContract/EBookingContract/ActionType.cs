/*
 * Record actions; implicit values run from Create 0 to Undelete 5.
 */
namespace EbookingContract
{
    public enum ActionType
    {
        Create,
        Modify,
        Cancel,
        Remove,
        Copy,
        Undelete
    };
}
