/*
 * Extends the column model for header columns with a resizable width, a sort direction and a value
 * filter, each of which tells the parent that the print layout changed. A resize takes width from,
 * or gives width to, the parent's selected header columns to the right of the resized one. Those
 * neighbours are updated through SetWidthWithoutResizingNeighbours, so the adjustment does not
 * cascade. MouseChanged relays pointer positions to MouseMoved subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EBooking
{
    public class PrintHeaderColumnModel: PrintColumnModel, IPrintColumnExtended
    {
        private ListSortDirection _direction;

        private object[] _filteredObjects;

        private Visibility _sortingVisibility;

        private double _width;

        public PrintHeaderColumnModel(IPrintColumnModelParent parent, ColumnData columnData): base(parent, columnData)
        {
            // New headers start 150 wide, with sorting hidden and no filter.
            _sortingVisibility = Visibility.Collapsed;
            _filteredObjects = new object[] { };
            _width = 150;
        }

        public event Action<Point?> MouseMoved;

        public string ContentString
        {
            get
            {
                return ColumnData.ContentStringFormat;
            }
        }

        [Bindable(true)]
        public override ListSortDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                // Only a real change raises Direction and signals the layout, so assigning the
                // same value does nothing.
                if (_direction != value)
                {
                    _direction = value;
                    OnPropertyChanged("Direction");
                    parent.PrintLayoutChangeNotify();
                }
            }
        }

        public object[] FilteredObjects
        {
            get
            {
                return _filteredObjects;
            }
            set
            {
                // Emptiness is captured before the assignment because the layout signal below
                // depends on it.
                var prevEmpty = _filteredObjects == null || _filteredObjects.Length == 0;
                var currEmpty = value == null || value.Length == 0;

                if (value == null)
                {
                    _filteredObjects = new object[] { };
                }
                else
                {
                    _filteredObjects = value;
                }

                Parent.FilterColumn(ID);

                OnPropertyChanged("IsFiltered");

                // Amounts to "new or old filter non-empty": only clearing an already empty filter
                // skips the layout signal, while FilterColumn and IsFiltered still fire.
                if (!currEmpty || (currEmpty && !prevEmpty))
                {
                    parent.PrintLayoutChangeNotify();
                }
            }
        }

        [Bindable(true)]
        public bool IsFiltered
        {
            get
            {
                return FilteredObjects != null && FilteredObjects.Count() > 0;
            }
        }

        public bool IsLastHeaderColumn
        {
            get
            {
                var lastColumn = Parent.SelectedHeaderColumns.LastOrDefault();
                var isLast = false;

                // Compared by reference with the last selected header column; false when that list
                // is empty.
                if (lastColumn != null && lastColumn == this)
                {
                    isLast = true;
                }

                return isLast;
            }
        }

        [Bindable(true)]
        public override Visibility SortingVisibility
        {
            get
            {
                return _sortingVisibility;
            }
            set
            {
                _sortingVisibility = value;
                OnPropertyChanged("SortingVisibility");
            }
        }

        [Bindable(true)]
        public double Width
        {
            get
            {
                var colMinWidth = 50;
                // One specific column ID gets a minimum of 20 instead of 50; the getter reports at
                // least that minimum whatever is stored.
                if (this.ColumnData.ID.ToString() == "38f42b08-1f04-457d-b7a7-0faaf164035d")
                {
                    colMinWidth = 20;
                }
                return Math.Max(_width, colMinWidth);
            }

            set
            {
                var colMinWidth = 50;
                if (this.ColumnData.ID.ToString() == "38f42b08-1f04-457d-b7a7-0faaf164035d")
                {
                    colMinWidth = 20;
                }
                // Values at or below the minimum are ignored outright, with no change and no
                // notification.
                if (value > colMinWidth)
                {
                    if (Parent.SelectedHeaderColumns.Count > 0)
                    {
                        var delta = value - _width;

                        // Growing takes width from columns to the right that are above the
                        // minimum. If their spare width in total is less than the growth, value is
                        // reset and nothing moves. A last column has no such neighbours, so its
                        // growth is refused.
                        if (delta > 0)
                        {
                            var columns = Parent.SelectedHeaderColumns
                                .SkipWhile(c => c != this)
                                .Skip(1)
                                .Where(c => c.Width - colMinWidth > 0)
                                .ToArray();

                            int columnsCount = columns.Count();

                            if (columns.Sum(c => c.Width - colMinWidth) < delta)
                            {
                                //Prevents X changing when there is not enough space to the right
                                value = _width;
                            }
                            else
                            {
                                var remaining = Math.Abs(delta);
                                var left = columnsCount;

                                // Columns with the least spare go first, each giving an equal
                                // share of what remains, or all its spare if that is smaller.
                                // Growing by 90 against widths 60, 100, 200 (minimum 50) takes 10,
                                // then min(80/2, 50)=40, then 40, leaving 50, 60, 160.
                                foreach (var col in columns.OrderBy(c => c.Width - colMinWidth))
                                {
                                    var deltaPart = Math.Min(remaining / left, col.Width - colMinWidth);
                                    col.SetWidthWithoutResizingNeighbours(col.Width - deltaPart);
                                    remaining -= deltaPart;
                                    left--;
                                }
                            }
                        }
                        else
                        {
                            // Shrinking spreads the freed width evenly over all columns to the
                            // right: shrinking by 30 with three such columns adds 10 to each.
                            var columns = Parent.SelectedHeaderColumns
                                .SkipWhile(c => c != this)
                                .Skip(1)
                                .ToArray();
                            int columnsCount = columns.Count();
                            var deltaPart = Math.Abs(delta) / columnsCount;

                            foreach (var col in columns)
                            {
                                col.SetWidthWithoutResizingNeighbours(col.Width + deltaPart);
                            }
                        }
                    }

                    // Stored after the neighbours are adjusted; when growth was refused this
                    // rewrites the old width but still raises Width and the layout signal.
                    _width = value;

                    OnPropertyChanged("Width");
                    parent.PrintLayoutChangeNotify();
                }
            }
        }

        public List<ISelectable> GetSelectableData()
        {
            // Titles use the column's format string, or ToString when it is empty; entries are
            // marked when FilteredObjects contains the value and are sorted by title.
            return Parent.GetAllValuesFromData(ID)
                .Select(d => new SelectableObject(d, string.IsNullOrEmpty(ColumnData.ContentStringFormat) ? d.ToString() : string.Format(ColumnData.ContentStringFormat, d), FilteredObjects.Contains(d)))
                .OrderBy(s => s.Title)
                .ToList<ISelectable>();
        }

        public void MouseChanged(Point? mousePosition)
        {
            if (MouseMoved != null)
            {
                MouseMoved(mousePosition);
            }
        }

        /// <summary>
        /// Stores the array as given, without the null replacement, the FilterColumn call or any
        /// notification.
        /// </summary>
        public void SetFilteredObjectsWithoutEventFiring(object[] filterObjects)
        {
            _filteredObjects = filterObjects;
        }

        /// <summary>
        /// Used by the resize logic on neighbours. It skips the minimum check, further
        /// redistribution and the layout signal, which the resizing column raises once itself.
        /// </summary>
        public void SetWidthWithoutResizingNeighbours(double width)
        {
            _width = width;

            OnPropertyChanged("Width");
        }
    }
}
