/*
 * Owner of print column models. It raises PropertyChanged, exposes the grouped print data parent
 * and the selected header columns, and carries out column requests by id or object: filtering,
 * sorting, listing all values, group column order, moving a header to another view and layout
 * change notice.
 */
namespace EBooking
{
    using System;
    using System.Collections.ObjectModel;

    public interface IPrintColumnModelParent
    {
        #region Public Events

        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        IGroupedPrintDataModelParent GroupPrintDataParent { get; }

        ObservableCollection<PrintHeaderColumnModel> SelectedHeaderColumns { get; }

        #region Public Methods and Operators

        void FilterColumn(Guid columnID);

        object[] GetAllValuesFromData(Guid columnID);

        int GetOrderOfGroupColumn(PrintGroupColumnModel printGroupColumnModel);

        void MoveColumnHeaderToAnotherView(object printColumnModel);

        void PrintLayoutChangeNotify();

        void SortByColumn(object column);

        #endregion
    }
}
