/*
 * Lookups for grouped printing: a column by id, the group columns, and a value chained to a group
 * column's value.
 */
namespace EBooking {
    public interface IGroupedPrintDataModelParent {
        ColumnData GetColumnDataByID(System.Guid columnID);
        EBooking.PrintGroupColumnModel[] GetGroupColumns();
        object GetValueByColumnChainedByGroupedColumn(System.Guid groupColID, object groupColValue, System.Guid chainedColumn);
    }
}
