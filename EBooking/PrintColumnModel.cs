/*
 * Wraps a print-layout column as a bindable model that reads its identity and format from
 * ColumnData and builds one child model per sub-column. SubPrintColumns holds the complete child
 * set. AvailableSubPrintColumns holds the children in use, in display order, and the add, remove
 * and reorder methods change only that list, drawing IDs from the full set. Sorting and moving to
 * another view are handed to the parent given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace EBooking
{
    public class PrintColumnModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Derived models read this field directly to notify the parent; the Parent property
        /// exposes the same field.
        /// </summary>
        protected IPrintColumnModelParent parent;

        private ObservableRangeCollection<PrintColumnModel> _availableSubPrintColumns;

        private ICommand _moveToAnotherViewCmd;

        private ICommand _sortByColumnCmd;

        /// <summary>
        /// Sets no ColumnData, so ID, Label and the other forwarding properties need ColumnData
        /// assigned before they are read.
        /// </summary>
        public PrintColumnModel(IPrintColumnModelParent parent)
        {
            this.parent = parent;
        }

        public PrintColumnModel(IPrintColumnModelParent parent, ColumnData columnData)
        {
            this.parent = parent;

            ColumnData = columnData;

            var subPrintColumns = new List<PrintColumnModel>();

            // Recurses through the sub-column tree, and every child gets the same parent as this
            // model.
            foreach(var subColumnData in columnData.SubColumnsData)
            {
                subPrintColumns.Add(new PrintColumnModel(parent, subColumnData));
            }

            // Both collections start with the same child instances, so SubPrintColumns stays the
            // full pool that AddAvailableColumn draws from.
            SubPrintColumns = subPrintColumns.ToArray();
            AvailableSubPrintColumns = new ObservableRangeCollection<PrintColumnModel>(subPrintColumns);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Bindable(true)]
        public ObservableRangeCollection<PrintColumnModel> AvailableSubPrintColumns
        {
            get
            {
                return _availableSubPrintColumns;
            }

            // Assigning a new collection raises no change notification.
            set
            {
                _availableSubPrintColumns = value;
            }
        }

        public ColumnData ColumnData { get; set; }

        public Guid ColumnGroupID
        {
            get
            {
                return ColumnData.ColumnGroupID;
            }
        }

        public string ContentStringFormat
        {
            get
            {
                return ColumnData.ContentStringFormat;
            }
        }

        /// <summary>
        /// Plain auto-property without notification; the derived header and group models override
        /// it to raise Direction.
        /// </summary>
        public virtual ListSortDirection Direction { get; set; }

        public Guid ID
        {
            get
            {
                return ColumnData.ID;
            }
        }

        public bool IsColumnGroup
        {
            get
            {
                return ColumnData.IsColumnGroup;
            }
        }

        [Bindable(true)]
        public bool IsFiltered
        {
            get
            {
                return false;
            }
        }

        public string Label
        {
            get
            {
                return ColumnData.Label;
            }
        }

        [Bindable(true)]
        public ICommand MoveToAnotherView
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                return _moveToAnotherViewCmd ?? (_moveToAnotherViewCmd = new CommandHandler(() => ModeToAnotherView(), true));
            }
        }

        public IPrintColumnModelParent Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        public Guid ShowColumnID
        {
            get
            {
                return ColumnData.ShowColumnID;
            }
        }

        [Bindable(true)]
        public ICommand SortByColumn
        {
            get
            {
                return _sortByColumnCmd ?? (_sortByColumnCmd = new CommandHandler(() => Sort(), true));
            }
        }

        /// <summary>
        /// Always Collapsed here, and assignments are discarded.
        /// </summary>
        [Bindable(true)]
        public virtual Visibility SortingVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
            set
            {
            }
        }

        public PrintColumnModel[] SubPrintColumns { get; set; }

        /// <summary>
        /// Accepts only IDs present in SubPrintColumns and skips IDs already available, so this
        /// method adds no duplicates; accepted columns go to the end.
        /// </summary>
        public void AddAvailableColumn(Guid columnID)
        {
            var column = SubPrintColumns.FirstOrDefault(col => col.ID == columnID);

            if (column != null && AvailableSubPrintColumns.Any(col => col.ID == columnID) == false)
            {
                AvailableSubPrintColumns.Add(column);
            }
        }

        public void AddRangeAvailableColumn(Guid[] columnIDs)
        {
            foreach (var columnID in columnIDs)
            {
                AddAvailableColumn(columnID);
            }
        }

        public void ClearAvailableColumns()
        {
            AvailableSubPrintColumns.Clear();
        }

        public bool ContainsAvailableColumn(Guid columnID)
        {
            return AvailableSubPrintColumns.Any(c => c.ID == columnID);
        }

        public PrintColumnModel GetAvailableColumn(Guid columnID)
        {
            return AvailableSubPrintColumns.FirstOrDefault(col => col.ID == columnID);
        }

        /// <summary>
        /// Moves itemToInsert next to itemToInsertAt. With [A,B,C,D], moving A onto C inserts at 3
        /// giving [A,B,C,A,D], then removes index 0 giving [B,C,A,D]. Moving D onto B inserts at 1
        /// giving [A,D,B,C,D], then removes index 4 giving [A,D,B,C].
        /// </summary>
        public void InsertColumnAt(PrintColumnModel itemToInsertAt, PrintColumnModel itemToInsert)
        {
            if (itemToInsert == null || itemToInsertAt == null)
            {
                return;
            }

            var indexItemToInsert = AvailableSubPrintColumns.IndexOf(itemToInsert);
            var indexItemToInsertAt = AvailableSubPrintColumns.IndexOf(itemToInsertAt);

            if (indexItemToInsert < indexItemToInsertAt)
            {
                AvailableSubPrintColumns.Insert(indexItemToInsertAt + 1, itemToInsert);
                AvailableSubPrintColumns.RemoveAt(indexItemToInsert);
            }
            else
            {
                // Inserting before the old position shifts it up by one, hence the +1 when
                // removing.
                AvailableSubPrintColumns.Insert(indexItemToInsertAt, itemToInsert);
                AvailableSubPrintColumns.RemoveAt(indexItemToInsert + 1);
            }
        }

        public bool RemoveAvailableColumn(Guid columnID)
        {
            var isRemoved = false;
            var column = AvailableSubPrintColumns.FirstOrDefault(col => col.ID == columnID);

            if (column != null)
            {
                AvailableSubPrintColumns.Remove(column);
                isRemoved = true;
            }

            return isRemoved;
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;

            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void ModeToAnotherView()
        {
            parent.MoveColumnHeaderToAnotherView(this);
        }

        /// <summary>
        /// The parent applies the sort first, and only then is the layout change signalled.
        /// </summary>
        private void Sort()
        {
            parent.SortByColumn(this);
            parent.PrintLayoutChangeNotify();
        }
    }
}
