/*
 * Extends the column model for grouping columns, adding an always-visible sort control, a value
 * filter and a left indent that grows with the column's order among the parent's group columns.
 * The constructor subscribes to the parent's PropertyChanged so that a change of
 * SelectedGroupColumns re-raises MarginByGroupingLevel, and Dispose removes that subscription.
 * Filter entries come from the parent's data, titled from the column's own format or from its
 * sub-columns' values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace EBooking
{
    public class PrintGroupColumnModel: PrintColumnModel, IPrintColumnExtended, IDisposable
    {
        /// <summary>
        /// Kept in a field so Dispose can remove the exact delegate that was added; until then the
        /// parent's event keeps this model referenced.
        /// </summary>
        private readonly PropertyChangedEventHandler propertyChangedHandler;

        private ListSortDirection _direction;

        private object[] _filteredObjects;

        public PrintGroupColumnModel(IPrintColumnModelParent parent, ColumnData columnData): base(parent, columnData)
        {
            propertyChangedHandler = (sender, e) =>
            {
                if (e.PropertyName == "SelectedGroupColumns")
                {
                    OnPropertyChanged("MarginByGroupingLevel");
                }
            };
            parent.PropertyChanged += propertyChangedHandler;

            _filteredObjects = new object[] { };
        }

        [Bindable(true)]
        public override ListSortDirection Direction
        {
            get
            {
                return _direction;
            }
            // Raises Direction on every assignment, even for an unchanged value, and sends no
            // layout change.
            set
            {
                _direction = value;
                OnPropertyChanged("Direction");
            }
        }

        public object[] FilteredObjects
        {
            get
            {
                return _filteredObjects;
            }
            // Null is stored as an empty array, so IsFiltered and Contains need no null check; the
            // parent filters by this ID before IsFiltered is raised.
            set
            {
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

        [Bindable(true)]
        public Thickness MarginByGroupingLevel
        {
            get
            {
                var level = Parent.GetOrderOfGroupColumn(this);

                // A negative order is clamped to 0; each level indents 20, so level 2 gives a left
                // margin of 40.
                if (level < 0) level = 0;

                return new Thickness(level * 20, 0, 0, 0);
            }
        }

        [Bindable(true)]
        public override Visibility SortingVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public void Dispose()
        {
            parent.PropertyChanged -= propertyChangedHandler;
        }

        public List<ISelectable> GetSelectableData()
        {
            var values = Parent.GetAllValuesFromData(ID);

            Func<object, string> groupColumnDataToString = d =>
            {
                var resultString = string.Empty;

                if (IsColumnGroup)
                {
                    // Aggregate without a seed throws on an empty sequence, hence the count check;
                    // sub-columns yielding 5 and X give the title "5, X".
                    if (AvailableSubPrintColumns.Count > 0)
                    {
                        resultString = AvailableSubPrintColumns
                                        .Select(item => string.Format(string.IsNullOrEmpty(item.ContentStringFormat) ? "{0}" : item.ContentStringFormat, Parent.GroupPrintDataParent.GetValueByColumnChainedByGroupedColumn(ID, d, item.ID)))
                                        .Aggregate((f, s) => f + ", " + s);
                    }
                    else
                    {
                        // Without available sub-columns the title comes from the ShowColumnID
                        // column, and stays empty if that column is not found.
                        var column = Parent.GroupPrintDataParent.GetColumnDataByID(ShowColumnID);

                        if (column != null)
                        {
                            resultString = string.Format(string.IsNullOrEmpty(column.ContentStringFormat) ? "{0}" : column.ContentStringFormat, Parent.GroupPrintDataParent.GetValueByColumnChainedByGroupedColumn(ID, d, ShowColumnID));
                        }
                    }
                }
                else
                {
                    resultString = string.IsNullOrEmpty(ColumnData.ContentStringFormat) ? d.ToString() : string.Format(ColumnData.ContentStringFormat, d);
                }

                return resultString;
            };

            // Each value becomes an entry, marked when FilteredObjects already contains it, and
            // entries are sorted by title.
            return values.Select(d => new SelectableObject(d, groupColumnDataToString(d), FilteredObjects.Contains(d))).OrderBy(s => s.Title).ToList<ISelectable>();
        }

        /// <summary>
        /// Stores the array as given, without the null replacement, the FilterColumn call or the
        /// IsFiltered notification.
        /// </summary>
        public void SetFilteredObjectsWithoutEventFiring(object[] filterObjects)
        {
            _filteredObjects = filterObjects;
        }
    }
}
