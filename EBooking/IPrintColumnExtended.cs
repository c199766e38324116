/*
 * Print column contract with its own PropertyChanged event, an ID, label, sort direction and
 * sorting visibility, filter state with the filtered objects, column data, available sub-columns
 * in an observable range collection for column groups, and a list of selectable values.
 */
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using cz.valvivex.com.EBooking;

    public interface IPrintColumnExtended
    {
        #region Public Events

        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        ObservableRangeCollection<PrintColumnModel> AvailableSubPrintColumns { get; }

        ColumnData ColumnData { get; set; }

        System.ComponentModel.ListSortDirection Direction { get; set; }

        /// <summary>
        /// A settable object array, so any value type can serve as a filter entry.
        /// </summary>
        object[] FilteredObjects { get; set; }

        Guid ID { get; }

        bool IsColumnGroup { get; }

        bool IsFiltered { get; }

        string Label { get; }

        Visibility SortingVisibility { get; set; }

        #endregion
        List<ISelectable> GetSelectableData();
    }
}
