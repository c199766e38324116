/*
 * Keeps a print layout as three collections: a pool of available column groups, an ordered list of
 * header columns and an ordered list of group columns. Load fills the pool from an XML column
 * definition. Drag-and-drop calls (InsertModelAt, MoveColumnHeaderToAnotherView,
 * MovePrintColumnToCollection) move column models between the collections, split column groups
 * into sub-columns for headers and rebalance header widths, then raise PrintLayoutChanged.
 * GetPrintLayout and SetPrintLayout save the layout to XML and restore it, and
 * GenerateDataTemplate turns the current groups and headers into nested WPF DataTemplates for the
 * printed rows. Load must run before SetPrintLayout or GetPrintColumnModelByID because both read
 * the printColumns query it sets, and SetPrintLayout also needs
 * HeaderColumnsItemsControlActualWidthService to be assigned.
 */
namespace EBooking
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Xml.Linq;
    using cz.valvivex.com.EBooking;

    public class PrintLayoutModel : INotifyPropertyChanged, IPrintColumnModelParent, IDisposable
    {
        /// <summary>
        /// Supplies font size, plan mode, maximum row height, the layout-edit flag and the data
        /// values used for filters. It is also exposed as GroupPrintDataParent.
        /// </summary>
        private IPrintLayoutModelParent parent;
        /// <summary>
        /// Time of day in milliseconds of the last row click. Zero means no click has been seen
        /// yet.
        /// </summary>
        private double previousClickTime;
        /// <summary>
        /// Deferred LINQ query set by Load. Each enumeration runs the query again and builds new
        /// PrintColumnModel objects, so instances from separate enumerations are not
        /// reference-equal even when their IDs match.
        /// </summary>
        private IEnumerable<PrintColumnModel> printColumns;

        /// <summary>
        /// All three collections start empty. Load fills AvailableColumns, and the drag-and-drop
        /// methods move entries between the collections.
        /// </summary>
        public PrintLayoutModel(IPrintLayoutModelParent parent)
        {
            this.parent = parent;
            this.AvailableColumns = new System.Collections.ObjectModel.ObservableCollection<PrintColumnModel>();
            this.SelectedHeaderColumns = new System.Collections.ObjectModel.ObservableCollection<PrintHeaderColumnModel>();
            this.SelectedGroupColumns = new System.Collections.ObjectModel.ObservableCollection<PrintGroupColumnModel>();
        }

        /// <summary>
        /// Static, so it is shared by every instance and cleared by any instance's Dispose. Returns
        /// the total pixel width that header columns can fill. It is used when no headers exist yet
        /// and when SetPrintLayout shares out undefined widths.
        /// </summary>
        public static Func<double> HeaderColumnsItemsControlActualWidthService { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<PrintColumnModel> AvailableColumns { get; set; }

        public IGroupedPrintDataModelParent GroupPrintDataParent
        {
            get { return this.parent; }
        }

        public System.Collections.ObjectModel.ObservableCollection<PrintGroupColumnModel> SelectedGroupColumns { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<PrintHeaderColumnModel> SelectedHeaderColumns { get; set; }

        /// <summary>
        /// Depth-first search of the visual tree. Returns the first descendant of type T whose Name
        /// equals childName, or the first descendant of type T at all when childName is null or
        /// empty. Returns null when parent is null or nothing matches.
        /// </summary>
        public static T FindFirstChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Children of another type are searched recursively so matches deeper in the tree
                // are still found.
                if (child as T == null)
                {
                    foundChild = FindFirstChild<T>(child, childName);
                    if (foundChild != null)
                    {
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // A T with a different name does not end the search. Its own subtree is
                    // searched next.
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }

                    foundChild = FindFirstChild<T>(child, childName);
                    if (foundChild != null)
                    {
                        break;
                    }
                }
                else
                {
                    // With no name to match, the first T reached in depth-first order wins.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        public event EventHandler FilterChanged;

        public void Dispose()
        {
            // Clears the static width service for all instances, so SetPrintLayout and the width
            // helpers need it assigned again before they run.
            PrintLayoutModel.HeaderColumnsItemsControlActualWidthService = null;
        }

        /// <summary>
        /// Raises FilterChanged so listeners can apply the filtering again. The event arguments are
        /// empty.
        /// </summary>
        public void FilterColumn(Guid columnID)
        {
            if (this.FilterChanged != null)
            {
                this.FilterChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds the template from the inside out. It starts from the row template and wraps it
        /// once for each group level. The loop runs from the last group to the first, so the first
        /// group ends up outermost. Example with groups [A, B]: index 1 (B) wraps the row template
        /// with a 20 px left margin, then index 0 (A) wraps that with a 5 px margin.
        /// </summary>
        public DataTemplate GenerateDataTemplate()
        {
            if (this.SelectedGroupColumns.Count > 0)
            {
                DataTemplate innerTemplate = this.GenerateItemsControlDataTemplate();
                for (int index = this.SelectedGroupColumns.Count - 1; index >= 0; index--)
                {
                    FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));

                    FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));

                    FrameworkElementFactory textblock = new FrameworkElementFactory(typeof(TextBlock));
                    // Each grouped item is expected to expose KeyString (the heading text) and
                    // Value (the child items, which are rendered by the inner template).
                    textblock.SetBinding(TextBlock.TextProperty, new Binding("KeyString"));
                    textblock.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
                    textblock.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                    // The heading is indented 15 px per nesting level plus 5 px: level 0 gives 5,
                    // level 2 gives 35.
                    textblock.SetValue(TextBlock.MarginProperty, new Thickness(Math.Max((15 * index) + 5, 0), 5, 0, 0));
                    textblock.SetValue(TextBlock.FontSizeProperty, (double)this.parent.PrintFontSize);
                    textblock.SetValue(StackPanel.VerticalAlignmentProperty, VerticalAlignment.Top);

                    FrameworkElementFactory itemsControl = new FrameworkElementFactory(typeof(ItemsControl));
                    itemsControl.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Value"));
                    // The fixed name allows FindFirstChild to locate this ItemsControl inside the
                    // generated visuals.
                    itemsControl.SetValue(ItemsControl.NameProperty, "OuterItemsControl");
                    itemsControl.SetValue(ItemsControl.ItemTemplateProperty, innerTemplate);

                    stackPanel.AppendChild(textblock);
                    stackPanel.AppendChild(itemsControl);

                    border.AppendChild(stackPanel);

                    // The new template becomes the item template of the next outer level on the
                    // following pass.
                    innerTemplate = new DataTemplate() { VisualTree = border };
                }

                return innerTemplate;
            }
            else
            {
                // Without grouping, rows are rendered directly with the flat row template.
                return this.GenerateItemsControlDataTemplate();
            }
        }

        public object[] GetAllValuesFromData(Guid columnID)
        {
            return this.parent.GetAllValuesFromData(columnID);
        }

        /// <summary>
        /// Zero-based position in the group order, or -1 when the column is not a selected group.
        /// </summary>
        public int GetOrderOfGroupColumn(PrintGroupColumnModel printGroupColumnModel)
        {
            return this.SelectedGroupColumns.IndexOf(printGroupColumnModel);
        }

        /// <summary>
        /// Searches the top-level groups first, then every group's sub-columns, and returns null
        /// when neither holds the ID. Because printColumns is deferred, each call returns newly
        /// built models.
        /// </summary>
        public PrintColumnModel GetPrintColumnModelByID(Guid id)
        {
            PrintColumnModel result = this.printColumns.FirstOrDefault(pc => pc.ID == id);
            if (result == null)
            {
                result = this.printColumns.SelectMany(p => p.SubPrintColumns).FirstOrDefault(pc => pc.ID == id);
            }

            return result;
        }

        /// <summary>
        /// Produces a &lt;printlayout&gt; element holding &lt;groups&gt; and &lt;headers&gt;. Each
        /// child holds columnid, issorted, sortdirection and filter. Group entries add subcolumns
        /// and header entries add width. SetPrintLayout reads this same shape back.
        /// </summary>
        public XElement GetPrintLayout()
        {
            var splteGroups = (from c in this.SelectedGroupColumns select new XElement("groupcolumn", this.GetColumnXMLContent(c, true))).ToArray();
            var splteHeaders = (from c in this.SelectedHeaderColumns select new XElement("headercolumn", this.GetColumnXMLContent(c, false))).ToArray();
            XElement element = new XElement("printlayout", new XElement("groups", splteGroups), new XElement("headers", splteHeaders));

            return element;
        }

        /// <summary>
        /// Dispatches on the type of the drop target. The derived types PrintHeaderColumnModel and
        /// PrintGroupColumnModel are tested before their base PrintColumnModel, because the base
        /// test would also match them.
        /// </summary>
        public void InsertModelAt(object modelToInsertAtObj, object insertedModelObj)
        {
            // Dropping a model onto itself changes nothing and raises no notification.
            if (modelToInsertAtObj == insertedModelObj)
            {
                return;
            }

            if (modelToInsertAtObj is PrintHeaderColumnModel)
            {
                this.InsertModelAtHeaderColumn(modelToInsertAtObj, insertedModelObj);
            }
            else if (modelToInsertAtObj is PrintGroupColumnModel)
            {
                this.InsertModelAtGroupColumn(modelToInsertAtObj, insertedModelObj);
            }
            else if (modelToInsertAtObj is PrintColumnModel)
            {
                this.InsertModelAtPrintColumn(modelToInsertAtObj, insertedModelObj);
            }

            // Raised after every dispatch, including when the target type matched no branch.
            this.PrintLayoutChangeNotify();
        }

        /// <summary>
        /// Expects columngroups children that each hold id, label, showcolumnid and a columns list,
        /// where each column has id, label and contentstring. Group data gets an empty content
        /// string and Guid.Empty as its parent. Column data gets its group's ID as parent and
        /// Guid.Empty as show column. Guid.Parse throws on malformed IDs, and a missing element
        /// causes a NullReferenceException.
        /// </summary>
        public void Load(XDocument printColumnsXML)
        {
            this.printColumns = from columnGroup in printColumnsXML.Root.Element("columngroups").Elements()
                                select new PrintColumnModel(this, new ColumnData(Guid.Parse(columnGroup.Element("id").Value), columnGroup.Element("label").Value, string.Empty, Guid.Empty, Guid.Parse(columnGroup.Element("showcolumnid").Value), (from column in columnGroup.Element("columns").Elements()
                                                                                                                                                                                                          select new ColumnData(Guid.Parse(column.Element("id").Value), column.Element("label").Value, column.Element("contentstring").Value, Guid.Parse(columnGroup.Element("id").Value), Guid.Empty, new ColumnData[0])).ToArray()));

            // This enumeration creates the model instances placed in the pool. Items are appended,
            // and AvailableColumns is not cleared first.
            foreach (PrintColumnModel column in this.printColumns)
            {
                this.AvailableColumns.Add(column);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action PrintLayoutChanged;

        public event EventHandler SortChanged;

        /// <summary>
        /// Toggles a column between the available pool and the selected side, only in layout-edit
        /// mode. The checks run in order and the first match moves the column: pool to headers, or
        /// headers/groups back to the pool.
        /// </summary>
        public void MoveColumnHeaderToAnotherView(object columnModelObj)
        {
            if (!this.parent.IsLayoutEdit)
            {
                return;
            }

            PrintColumnModel columnModel = columnModelObj as PrintColumnModel;

            if (columnModel != null)
            {
                if (columnModel.IsColumnGroup)
                {
                    // A whole group still in the pool goes to the headers as its sub-columns. A
                    // group shown as a group column goes back to the pool.
                    if (this.AvailableColumns.IndexOf(columnModel) >= 0)
                    {
                        this.MovePrintColumnToCollection(columnModelObj, "SelectedHeaderColumns");
                        return;
                    }

                    PrintGroupColumnModel printGroupColumnModel = columnModelObj as PrintGroupColumnModel;
                    if (printGroupColumnModel != null && this.SelectedGroupColumns.IndexOf(printGroupColumnModel) >= 0)
                    {
                        this.MovePrintColumnToCollection(columnModelObj, "AvailableColumns");
                        return;
                    }
                }
                else
                {
                    // Parent of this column
                    Guid parentid = columnModel.ColumnGroupID;
                    // The parent group in the pool must still list this sub-column. Otherwise the
                    // column has already been taken out of it.
                    if (this.AvailableColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(columnModel.ID)) != null)
                    {
                        this.MovePrintColumnToCollection(columnModelObj, "SelectedHeaderColumns");
                        return;
                    }

                    if (this.SelectedHeaderColumns.FirstOrDefault(c => c.ID == columnModel.ID) != null)
                    {
                        this.MovePrintColumnToCollection(columnModelObj, "AvailableColumns");
                        return;
                    }

                    // The column may be a sub-column inside a selected group column. In that case
                    // it returns to the pool.
                    PrintGroupColumnModel printGroupColumnModel = this.SelectedGroupColumns.FirstOrDefault(
                        c => c.ID == parentid && c.ContainsAvailableColumn(columnModel.ID));
                    if (printGroupColumnModel != null && printGroupColumnModel.ContainsAvailableColumn(columnModel.ID))
                    {
                        this.MovePrintColumnToCollection(columnModelObj, "AvailableColumns");
                        return;
                    }

                    // The column may be a group column of its own, for example a single sub-column
                    // that was dropped into the groups.
                    if (this.SelectedGroupColumns.FirstOrDefault(c => c.ID == columnModel.ID) != null)
                    {
                        this.MovePrintColumnToCollection(columnModelObj, "AvailableColumns");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point that adds the change notification. SetPrintLayout calls the internal
        /// version directly so that restoring many columns raises PrintLayoutChanged once at the
        /// end.
        /// </summary>
        public void MovePrintColumnToCollection(object columnModel, string collectionName)
        {
            this.MovePrintColumnToCollection_Internal(columnModel, collectionName);

            this.PrintLayoutChangeNotify();
        }

        public void PrintLayoutChangeNotify()
        {
            if (this.PrintLayoutChanged != null)
            {
                this.PrintLayoutChanged();
            }
        }

        /// <summary>
        /// Attached to every row Grid by GenerateItemsControlDataTemplate. It selects the row's
        /// PrintDataModel and then checks the click timing for a double click. The cast throws if
        /// the sender is not a Grid.
        /// </summary>
        public void RowGrid_mouseClick(object sender, EventArgs e)
        {
            Grid gridControl = (Grid)sender;

            if (gridControl != null)
            {
                PrintDataModel printDataModel = gridControl.DataContext as PrintDataModel;
                if (printDataModel != null)
                {
                    printDataModel.SelectThis();
                }

                // The timing check runs even when the DataContext is not a PrintDataModel.
                this.fireIfEventfDoubleClick(printDataModel);
            }
        }

        /// <summary>
        /// Rebuilds the layout from XML in the form written by GetPrintLayout. It resets every
        /// column to available, applies groups, then applies headers with their widths, and
        /// notifies once at the end.
        /// </summary>
        public void SetPrintLayout(XElement printLayoutXelem)
        {
            if (printLayoutXelem == null)
            {
                throw new ArgumentException("layout");
            }

            // resets layout
            PrintColumnModel[] availableColumnModels =
                (from c in this.AvailableColumns.Union(
                        from c in this.SelectedGroupColumns
                        select new PrintColumnModel(this, c.ColumnData)).Union(
                        from c in this.SelectedHeaderColumns
                        select new PrintColumnModel(this, c.ColumnData))
                 select c).ToArray();

            // The three collections are emptied and the pool is refilled from printColumns.
            // Because that query runs again, the pool holds newly built full groups with all their
            // sub-columns.
            this.SelectedGroupColumns.Clear();
            this.SelectedHeaderColumns.Clear();
            this.AvailableColumns.Clear();

            foreach (PrintColumnModel c in this.printColumns)
            {
                this.AvailableColumns.Add(c);
            }

            // Add group colimns
            foreach (XElement group in printLayoutXelem.Element("groups").Elements())
            {
                // Groups are applied before headers, so headers are taken from whatever
                // sub-columns remain in the pool.
                this.AddPrintColumnToSelectedGroup(group);
            }

            var headers = printLayoutXelem.Element("headers").Elements();
            // Headers with a missing or empty width element share the leftover width. Headers with
            // a width keep their saved value.
            var columnsWithoutDefinedWidth = headers.Where(c => c.Element("width") == null || string.IsNullOrEmpty(c.Element("width").Value)).ToArray();
            var columnsWithDefinedWidth = headers.Except(columnsWithoutDefinedWidth).ToArray();

            double widthOfColumnsWithWidth = 0;

            if (columnsWithDefinedWidth.Length != 0)
            {
                // The invariant culture matches how GetColumnXMLContent writes widths, so "120.5"
                // parses the same on any machine.
                widthOfColumnsWithWidth = columnsWithDefinedWidth.Sum(c => double.Parse(c.Element("width").Value, System.Globalization.CultureInfo.InvariantCulture));
            }

            // The leftover width is shared equally. Example: a service width of 800 and saved
            // widths 200 + 100 leave 500, so two headers without a width get 250 each.
            double avalilableWidth = PrintLayoutModel.HeaderColumnsItemsControlActualWidthService() - widthOfColumnsWithWidth;

            double widthOfUndefinedWitColumn = 0;
            if (columnsWithoutDefinedWidth.Count() > 0)
            {
                widthOfUndefinedWitColumn = avalilableWidth / columnsWithoutDefinedWidth.Count();
            }

            // Add header columns
            foreach (XElement header in headers)
            {
                // Headers are added in XML order, which becomes their column order.
                this.AddPrintColumnToSelectedHeader(header, widthOfUndefinedWitColumn);
            }

            this.PrintLayoutChangeNotify();
        }

        /// <summary>
        /// Toggles sorting for a selected column. A group column flips its direction. A header that
        /// already shows its sort indicator flips direction. Any other header becomes the only
        /// sorted header, ascending. SortChanged fires only when a matching column was found.
        /// </summary>
        public void SortByColumn(object column)
        {
            bool isChanged = false;

            PrintGroupColumnModel printGroupColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == (column as PrintColumnModel).ID);
            if (printGroupColumnModel != null)
            {
                printGroupColumnModel.Direction = this.GetOpositeDirection(printGroupColumnModel.Direction);
                isChanged = true;
            }
            else
            {
                PrintHeaderColumnModel printHeaderColumnModel = this.SelectedHeaderColumns.FirstOrDefault(c => c.ID == (column as PrintColumnModel).ID);
                if (printHeaderColumnModel != null)
                {
                    if (printHeaderColumnModel.SortingVisibility == Visibility.Visible)
                    {
                        if (printHeaderColumnModel.Direction == ListSortDirection.Ascending)
                        {
                            printHeaderColumnModel.Direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            printHeaderColumnModel.Direction = ListSortDirection.Ascending;
                        }
                    }
                    else
                    {
                        printHeaderColumnModel.Direction = ListSortDirection.Ascending;
                        printHeaderColumnModel.SortingVisibility = Visibility.Visible;
                        // Only one header shows a sort indicator at a time. Group columns keep
                        // their own sort state.
                        foreach (var otherHeader in this.SelectedHeaderColumns.Where(c => c.ID != (column as PrintColumnModel).ID))
                        {
                            otherHeader.SortingVisibility = Visibility.Collapsed;
                        }
                    }

                    isChanged = true;
                }
            }

            if (isChanged && this.SortChanged != null)
            {
                this.SortChanged(this, new EventArgs());
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Places a non-group column, already detached from its source, into the named collection.
        /// groupColumnModel is its parent group, which supplies the data when the column returns to
        /// the pool.
        /// </summary>
        private void AddPrintColumnToCollection(string collectionName, PrintColumnModel groupColumnModel, PrintColumnModel columnModel, MoveColumnData movedata = null)
        {
            switch (collectionName)
            {
                case "AvailableColumns":
                    // Returning to the pool merges the column into an existing entry for its
                    // group, if there is one.
                    PrintColumnModel existPrintColumnModel = this.AvailableColumns.FirstOrDefault(c => c.ID == groupColumnModel.ID);
                    if (existPrintColumnModel == null)
                    {
                        PrintColumnModel printColumnModel = new PrintColumnModel(this, groupColumnModel.ColumnData);
                        // A new pool entry is cleared first so it lists only the returned column,
                        // not the whole group.
                        printColumnModel.ClearAvailableColumns();
                        printColumnModel.AddAvailableColumn(columnModel.ID);
                        this.AvailableColumns.Add(printColumnModel);
                    }
                    else
                    {
                        existPrintColumnModel.AddAvailableColumn(columnModel.ID);
                    }

                    break;
                case "SelectedHeaderColumns":
                    PrintHeaderColumnModel phc = new PrintHeaderColumnModel(this, columnModel.ColumnData);
                    if (movedata == null)
                    {
                        // With no explicit width, the new header takes up to 100 px freed from the
                        // other headers. If there are no headers, it takes the whole service
                        // width.
                        double width = this.CreateWidthInSelectedHeaders(100);
                        phc.Width = width;
                    }
                    else
                    {
                        // A restored or given width is applied without shrinking the neighbouring
                        // headers.
                        phc.SetWidthWithoutResizingNeighbours(movedata.Width);
                    }

                    this.SelectedHeaderColumns.Add(phc);
                    break;
                case "SelectedGroupColumns":
                    // The column becomes a group column of its own. The return has the same effect
                    // as break.
                    PrintGroupColumnModel gc = new PrintGroupColumnModel(this, columnModel.ColumnData);
                    this.SelectedGroupColumns.Add(gc);
                    this.OnPropertyChanged("SelectedGroupColumns");
                    return;
                // Unknown collection names fall back to adding the column to the pool.
                default:                
                    this.AvailableColumns.Add(new PrintColumnModel(this, columnModel.ColumnData));
                    break;
            }
        }

        /// <summary>
        /// Restores one saved group column. It reads columnid, issorted ("true"/"false"),
        /// sortdirection ("0" means ascending, matching the integer written by GetColumnXMLContent)
        /// and an optional typed filter list. It then moves the column into the groups and restores
        /// its listed sub-columns.
        /// </summary>
        private void AddPrintColumnToSelectedGroup(XElement group)
        {
            Guid id = Guid.Parse(group.Element("columnid").Value);
            bool isSorted = bool.Parse(group.Element("issorted").Value);
            string sortDirection = group.Element("sortdirection").Value;
            object[] filteredObjects = new object[0];

            // A missing filter, or type "none", leaves the filter empty.
            if (group.Element("filter") != null && group.Element("filter").Attribute("type").Value != "none")
            {
                // The stored type name is the one GetColumnXMLContent wrote from the first
                // filtered value. Each item string is converted back with that type.
                Type filterType = Type.GetType(group.Element("filter").Attribute("type").Value);

                filteredObjects = (from item in @group.Element("filter").Elements("item")
                                   select ColumnsHelper.ConvertStringToObject(item.Value, filterType))
                        .ToArray();
            }
            
            // A whole group stays in the pool when it is moved to the groups, and its group column
            // starts with no sub-columns. The subcolumns loop below then pulls them in one by one.
            PrintColumnModel column = this.AvailableColumns.FirstOrDefault(c => c.ID == id);
            if (column != null)
            {
                this.MovePrintColumnToCollection_Internal(column, "SelectedGroupColumns");
            }
            else
            {
                // A single sub-column can also serve as a group column by itself.
                column = this.AvailableColumns.SelectMany(p => p.AvailableSubPrintColumns).FirstOrDefault(pc => pc.ID == id);
                if (column != null)
                {
                    this.MovePrintColumnToCollection_Internal(column, "SelectedGroupColumns");
                }
            }

            // An ID that matches nothing leaves the group out, and its sort, filter and sub-column
            // settings are skipped.
            PrintGroupColumnModel groupColumn = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == id);
            if (groupColumn == null)
            {
                return;
            }

            groupColumn.SortingVisibility = isSorted ? Visibility.Visible : Visibility.Collapsed;
            groupColumn.Direction = sortDirection == "0" ? ListSortDirection.Ascending : ListSortDirection.Descending;
            groupColumn.FilteredObjects = filteredObjects;

            // Each listed sub-column is moved from its pool group into this group column through
            // InsertModelAt. A pool group left empty is removed, and PrintLayoutChanged fires for
            // each sub-column.
            foreach (XElement subcolumn in group.Element("subcolumns").Elements())
            {
                Guid subColId = Guid.Parse(subcolumn.Value);
                PrintColumnModel subcolumnModel = this.AvailableColumns.SelectMany(p => p.AvailableSubPrintColumns).FirstOrDefault(pc => pc.ID == subColId);
                this.InsertModelAt(groupColumn, subcolumnModel);
            }
        }

        /// <summary>
        /// Restores one saved header column in the same way as a group column. It uses the saved
        /// width, or calculatedWidth when none is saved. Only sub-columns still in the pool are
        /// matched, so an ID not found there adds no header.
        /// </summary>
        private void AddPrintColumnToSelectedHeader(XElement header, double calculatedWidth)
        {
            Guid id = Guid.Parse(header.Element("columnid").Value);
            bool isSorted = bool.Parse(header.Element("issorted").Value);
            string sortDirection = header.Element("sortdirection").Value;

            object[] filteredObjects = new object[0];
            if (header.Element("filter") != null && header.Element("filter").Attribute("type").Value != "none")
            {
                Type filterType = Type.GetType(header.Element("filter").Attribute("type").Value);

                filteredObjects = (from item in header.Element("filter").Elements("item")
                                   select ColumnsHelper.ConvertStringToObject(item.Value, filterType))
                        .ToArray();
            }

            double width = calculatedWidth;
            if (header.Element("width") != null && !string.IsNullOrEmpty(header.Element("width").Value))
            {
                width = double.Parse(header.Element("width").Value, System.Globalization.CultureInfo.InvariantCulture);
            }   

            // find column in subcolumns
            PrintColumnModel column = this.AvailableColumns.SelectMany(p => p.AvailableSubPrintColumns).FirstOrDefault(pc => pc.ID == id);
            if (column != null)
            {
                // MoveColumnData carries the width so the new header keeps it without shrinking
                // neighbours.
                this.MovePrintColumnToCollection_Internal(column, "SelectedHeaderColumns", new MoveColumnData { Width = width });
                PrintHeaderColumnModel headerColumn = this.SelectedHeaderColumns.First(c => c.ID == id);
                headerColumn.SortingVisibility = isSorted ? Visibility.Visible : Visibility.Collapsed;
                headerColumn.Direction = sortDirection == "0" ? ListSortDirection.Ascending : ListSortDirection.Descending;
                headerColumn.FilteredObjects = filteredObjects;
            }
        }

        /// <summary>
        /// Frees space for a new header by shrinking existing headers, never below 50 px each, and
        /// returns the amount freed for the caller to use as the new width. The amount is the
        /// smaller of wantedWidth and the total excess over 50. It is spread equally over headers
        /// wider than 50, narrowest first.
        /// </summary>
        private double CreateWidthInSelectedHeaders(double wantedWidth)
        {
            if (this.SelectedHeaderColumns.Count() > 0)
            {
                double widthToReduce = Math.Min(this.SelectedHeaderColumns.Sum(c => c.Width - 50), wantedWidth);
                // Narrowest first, so a header that cannot give its full share is handled early
                // and the shortfall moves to the wider headers.
                PrintHeaderColumnModel[] greaterThenTwentyHeaders = this.SelectedHeaderColumns.Where(c => c.Width - 50 > 0).OrderBy(c => c.Width).ToArray();    
                int count = greaterThenTwentyHeaders.Count();                
                double widthToReduceForEach = widthToReduce / count;

                for (int i = 0; i < count; i++)
                {
                    PrintHeaderColumnModel header = greaterThenTwentyHeaders.ElementAt(i);
                    if (header.Width - widthToReduceForEach > 50)
                    {
                        header.SetWidthWithoutResizingNeighbours(header.Width - widthToReduceForEach);
                    }
                    else
                    {
                        // The share this header cannot give is spread over the headers still to
                        // come. Example: widths 60, 200, 300 with 100 wanted give a share of
                        // 33.33. Header 60 gives only 10, so the new share is (2×33.33 + 33.33 −
                        // 60 + 50) / 2 = 45. The result is 50, 155, 255, which frees exactly 100.
                        widthToReduceForEach = ((((count - 1) - i) * widthToReduceForEach) + widthToReduceForEach - header.Width + 50) / ((count - 1) - i);
                        header.SetWidthWithoutResizingNeighbours(50);
                    }
                }

                return widthToReduce;
            }

            // With no headers, a new header takes the whole available width.
            return PrintLayoutModel.HeaderColumnsItemsControlActualWidthService();
        }

        /// <summary>
        /// Two row clicks less than 500 ms apart count as a double click. The time is stored after
        /// every click, so a third quick click also fires DoubleClickThis.
        /// </summary>
        private void fireIfEventfDoubleClick(PrintDataModel model)
        {
            double time = DateTime.Now.TimeOfDay.TotalMilliseconds;
            if (this.previousClickTime != 0 && (time - this.previousClickTime) < 500)
            {
                model.DoubleClickThis();
            }

            this.previousClickTime = time;
        }

        /// <summary>
        /// Builds the flat row template: one Grid per data item, with one pixel-wide column and one
        /// wrapped TextBlock per selected header. The data item is expected to expose
        /// AppointmentID, BackgroundColorRow, ForegroundColor, FontStyle, FontWeight and a property
        /// for each column, named by ColumnsHelper.
        /// </summary>
        private DataTemplate GenerateItemsControlDataTemplate()
        {
            FrameworkElementFactory gridControlFactory = new FrameworkElementFactory(typeof(Grid));
            gridControlFactory.SetValue(Grid.NameProperty, "InnerGrid");
            gridControlFactory.SetValue(Grid.TagProperty, new Binding("AppointmentID") { FallbackValue = Guid.Empty });
            // Each generated row routes mouse-down to this instance's RowGrid_mouseClick.
            gridControlFactory.AddHandler(Grid.MouseDownEvent, new MouseButtonEventHandler(this.RowGrid_mouseClick));
            gridControlFactory.SetBinding(Grid.BackgroundProperty, new Binding("BackgroundColorRow"));

            // The tooltip binding is added only for these plan modes. Other modes show no row
            // tooltip.
            if (this.parent.PrintPlanMode == PrintPlanModeEnum.presenceSummary ||
                this.parent.PrintPlanMode == PrintPlanModeEnum.CynolinBreakSchedule || this.parent.PrintPlanMode == PrintPlanModeEnum.CynolinMonthlyResolution)
            {
                gridControlFactory.SetBinding(Grid.ToolTipProperty, new Binding("ToolTipPresence") { FallbackValue = "Popis není dostupný." });
            }

            for (int columnIndex = 0; columnIndex < this.SelectedHeaderColumns.Count; columnIndex++)
            {
                PrintHeaderColumnModel column = this.SelectedHeaderColumns[columnIndex];

                FrameworkElementFactory columnDefinition = new FrameworkElementFactory(typeof(ColumnDefinition));
                columnDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLength(column.Width, GridUnitType.Pixel));
                gridControlFactory.AppendChild(columnDefinition);

                Thickness thickness = new Thickness(0, 5, 0, 0);
                // The first cell is indented 20 px per group level so row text lines up under the
                // nested group headings. Example: two groups give 40 px.
                if (columnIndex == 0)
                {
                    thickness = new Thickness(20 * this.SelectedGroupColumns.Count, 5, 0, 0);
                }

                FrameworkElementFactory textblock = new FrameworkElementFactory(typeof(TextBlock));
                textblock.SetValue(TextBlock.FontSizeProperty, (double)this.parent.PrintFontSize);
                textblock.SetValue(StackPanel.VerticalAlignmentProperty, VerticalAlignment.Center);
                textblock.SetBinding(TextBlock.ForegroundProperty, new Binding("ForegroundColor"));
                textblock.SetBinding(TextBlock.FontStyleProperty, new Binding("FontStyle"));
                textblock.SetBinding(TextBlock.FontWeightProperty, new Binding("FontWeight"));
                textblock.SetValue(StackPanel.VerticalAlignmentProperty, VerticalAlignment.Top);
                textblock.SetValue(TextBlock.MarginProperty, thickness);
                textblock.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                textblock.SetValue(Grid.ColumnProperty, columnIndex);
                // The binding path comes from the column ID, and the column's ContentString is
                // used as the format string.
                textblock.SetBinding(TextBlock.TextProperty, new Binding(ColumnsHelper.GetBindingPropertyNameByColumnID(column.ID)) { StringFormat = column.ContentString });
                if (this.parent.MaxRowHeight > 0)
                {
                    // Limits the row to MaxRowHeight lines of about font size + 5 px each.
                    // Example: 3 lines at size 10 gives 45 px.
                    textblock.SetValue(TextBlock.MaxHeightProperty, (double)(this.parent.MaxRowHeight * (this.parent.PrintFontSize + 5)));
                }

                gridControlFactory.AppendChild(textblock);
            }

            return new DataTemplate() { VisualTree = gridControlFactory };
        }

        /// <summary>
        /// Picks a width for each sub-column of a group being added as headers. The spare width of
        /// the existing headers (each header's width minus 50) is divided by the sub-column count
        /// and snapped to 100, 75 or 50. Example: a spare width of 240 over 4 sub-columns gives 60,
        /// which snaps to 50.
        /// </summary>
        private double GetAvailableWidthOfSubPrintColumn(PrintColumnModel columnModel)
        {
            if (this.SelectedHeaderColumns.Count() > 0)
            {
                double availableWidth = this.SelectedHeaderColumns.Sum(c => c.Width - 50);
                int columnsCount = columnModel.AvailableSubPrintColumns.Count();

                double width = availableWidth / columnsCount;

                if (width > 100)
                {
                    width = 100;
                }
                else if (width <= 100 && width > 75)
                {
                    width = 75;
                }
                else
                {
                    width = 50;
                }

                return width;
            }

            // With no headers yet, the full width is split evenly. Example: 800 over 4 sub-columns
            // gives 200 each.
            return PrintLayoutModel.HeaderColumnsItemsControlActualWidthService() / columnModel.AvailableSubPrintColumns.Count();
        }

        /// <summary>
        /// Builds the child elements of one saved column. The filter type is taken from the first
        /// filtered value, so all values are assumed to share that type. Width is added for headers
        /// and the sub-column list is added when requested.
        /// </summary>
        private XElement[] GetColumnXMLContent(IPrintColumnExtended column, bool hasSubcolumns)
        {
            XElement[] attributes = new[]
                                        {
                                            new XElement("columnid", column.ID),
                                            new XElement("issorted", column.SortingVisibility == Visibility.Visible),
                                            new XElement("sortdirection", (int)column.Direction),
                                            new XElement(
                                                "filter",
                                                column.IsFiltered
                                                    ? new XAttribute("type", column.FilteredObjects[0].GetType())
                                                    : new XAttribute("type", "none"),
                                                column.IsFiltered
                                                    ? (from f in column.FilteredObjects select new XElement("item", ColumnsHelper.ConvertObjectToString(f))).ToArray()
                                                    : new XElement[0])
                                        };

            if (column is PrintHeaderColumnModel)
            {
                // XElements are compared by reference, so Union here only appends the width
                // element.
                attributes = attributes.Union(new[] { new XElement("width", ((PrintHeaderColumnModel)column).Width.ToString(System.Globalization.CultureInfo.InvariantCulture)) }).ToArray();
            }

            if (hasSubcolumns)
            {
                attributes = attributes.Union(new[] { new XElement("subcolumns", this.GetSubColumnsXElemns(column)) }).ToArray();
            }

            return attributes;
        }

        private ListSortDirection GetOpositeDirection(ListSortDirection direction)
        {
            if (direction == ListSortDirection.Ascending)
            {
                return ListSortDirection.Descending;
            }

            return ListSortDirection.Ascending;
        }

        /// <summary>
        /// Lists the IDs of the sub-columns still held by a group column. A plain column gets an
        /// empty list.
        /// </summary>
        private XElement[] GetSubColumnsXElemns(IPrintColumnExtended column)
        {
            List<XElement> xelems = new List<XElement>();

            if (column.IsColumnGroup && column.AvailableSubPrintColumns.Count > 0)
            {
                foreach (PrintColumnModel availableColumn in column.AvailableSubPrintColumns)
                {
                    xelems.Add(new XElement("subcolumnid", availableColumn.ID));
                }
            }

            return xelems.ToArray();
        }

        /// <summary>
        /// Moves an item already in the collection to the target's position. Inserting before
        /// removing keeps both indices valid. Example: moving A onto C in [A,B,C,D] gives
        /// [B,C,A,D], so an item moved forward lands after the target. Moving D onto B gives
        /// [A,D,B,C], so an item moved backward lands before the target.
        /// </summary>
        private void InsertItemAt_SameSources<T>(System.Collections.ObjectModel.ObservableCollection<T> collection, T itemToInsertAt, T itemToInsert) where T : class
        {
            int index = collection.IndexOf(itemToInsert);
            int indexToInsert = collection.IndexOf(itemToInsertAt);

            if (index < indexToInsert)
            {
                collection.Insert(indexToInsert + 1, itemToInsert);
                collection.RemoveAt(index);
                return;
            }

            collection.Insert(indexToInsert, itemToInsert);
            collection.RemoveAt(index + 1);      
        }

        /// <summary>
        /// Handles a drop onto a group column. Depending on what was dropped, it merges into the
        /// group, folds a sub-column back into its parent group, reorders the groups, or adds a new
        /// group column before the target.
        /// </summary>
        private void InsertModelAtGroupColumn(object modelToInsertAtObj, object insertedModelObj)
        {
            PrintGroupColumnModel modelToInsertAt = modelToInsertAtObj as PrintGroupColumnModel;

            if (insertedModelObj is PrintGroupColumnModel)
            {
                PrintGroupColumnModel insertedModel = insertedModelObj as PrintGroupColumnModel;
                // Another entry of the same group was dropped, so its sub-columns are merged into
                // the target and the dragged entry is removed.
                if (insertedModel.ID == modelToInsertAt.ID)
                {
                    this.SelectedGroupColumns.Remove(insertedModel);

                    foreach (var column in insertedModel.AvailableSubPrintColumns)
                    {
                        modelToInsertAt.AddAvailableColumn(column.ID);
                    }
                }
                else if (modelToInsertAt.IsColumnGroup && !insertedModel.IsColumnGroup && modelToInsertAt.ID == insertedModel.ColumnGroupID)
                {
                    this.SelectedGroupColumns.Remove(insertedModel);
                    modelToInsertAt.AddAvailableColumn(insertedModel.ID);
                }
                else
                {
                    this.InsertItemAt_SameSources(this.SelectedGroupColumns, modelToInsertAt, insertedModel);
                }
            }
            else if (insertedModelObj is PrintHeaderColumnModel)
            {
                var insertedModel = insertedModelObj as PrintHeaderColumnModel;
                // A header dropped onto its parent group leaves the headers and becomes one of
                // that group's sub-columns.
                if (modelToInsertAt.IsColumnGroup && !insertedModel.IsColumnGroup && modelToInsertAt.ID == insertedModel.ColumnGroupID)
                {
                    this.SelectedHeaderColumns.Remove(insertedModel);
                    modelToInsertAt.AddAvailableColumn(insertedModel.ID);
                }
                else
                {
                    // Any other header becomes a new group column placed before the target.
                    this.SelectedHeaderColumns.Remove(insertedModel);
                    int index = this.SelectedGroupColumns.IndexOf(modelToInsertAt);
                    this.SelectedGroupColumns.Insert(index, new PrintGroupColumnModel(this, insertedModel.ColumnData));
                }
            }
            else if (insertedModelObj is PrintColumnModel)
            {
                PrintColumnModel insertedModel = insertedModelObj as PrintColumnModel;
                if (modelToInsertAt.IsColumnGroup && !insertedModel.IsColumnGroup && modelToInsertAt.ID == insertedModel.ColumnGroupID)
                {
                    // Already listed in the target, so nothing moves and no duplicate appears.
                    if (!modelToInsertAt.ContainsAvailableColumn(insertedModel.ID))
                    {
                        Guid parentid = insertedModel.ColumnGroupID;
                        // The column is taken from its pool group, which is removed once empty, or
                        // else from another selected group that still lists it.
                        PrintColumnModel oldParent = this.AvailableColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(insertedModel.ID));
                        if (oldParent != null)
                        {
                            oldParent.RemoveAvailableColumn(insertedModel.ID);
                            if (oldParent.AvailableSubPrintColumns.Count == 0)
                            {
                                this.AvailableColumns.Remove(oldParent);
                            }
                        }
                        else
                        {
                            PrintGroupColumnModel oldGroup = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(insertedModel.ID));
                            if (oldGroup != null)
                            {
                                oldGroup.RemoveAvailableColumn(insertedModel.ID);
                            }
                        }

                        modelToInsertAt.AddAvailableColumn(insertedModel.ID);
                    }
                }
                else
                {
                    // Any other pool column becomes a new group column before the target. A whole
                    // group enters with no sub-columns.
                    int index = this.SelectedGroupColumns.IndexOf(modelToInsertAt);
                    if (insertedModel.IsColumnGroup)
                    {
                        PrintGroupColumnModel printGroupColumnModel = new PrintGroupColumnModel(this, insertedModel.ColumnData);                        
                        printGroupColumnModel.ClearAvailableColumns();                        
                        this.SelectedGroupColumns.Insert(index, printGroupColumnModel);
                    }
                    else
                    {
                        // A single column is first detached from its pool group or its current
                        // group.
                        RemovePrintColumnFromParent(insertedModel);
                        this.SelectedGroupColumns.Insert(index, new PrintGroupColumnModel(this, insertedModel.ColumnData));
                    }
                }
            }

            this.OnPropertyChanged("SelectedGroupColumns");
        }

        /// <summary>
        /// Handles a drop onto a header. A dragged header is reordered. A dragged group, from the
        /// groups or the pool, is expanded into one header per sub-column, and a single column
        /// becomes one new header. New headers are placed before the target.
        /// </summary>
        private void InsertModelAtHeaderColumn(object modelToInsertAtObj, object insertedModelObj)
        {
            PrintHeaderColumnModel modelToInsertAt = modelToInsertAtObj as PrintHeaderColumnModel;
            if (insertedModelObj is PrintHeaderColumnModel)
            {
                PrintHeaderColumnModel insertedModel = insertedModelObj as PrintHeaderColumnModel;                
                this.InsertItemAt_SameSources(this.SelectedHeaderColumns, modelToInsertAt, insertedModel);
            }
            else if (insertedModelObj is PrintGroupColumnModel)
            {
                var insertedModel = insertedModelObj as PrintGroupColumnModel;
                if (insertedModel.IsColumnGroup)
                {
                    this.SelectedGroupColumns.Remove(insertedModel);
                    this.OnPropertyChanged("SelectedGroupColumns");

                    int index = this.SelectedHeaderColumns.IndexOf(modelToInsertAt);

                    PrintHeaderColumnModel column;

                    // Same 100/75/50 snapping as GetAvailableWidthOfSubPrintColumn, based on the
                    // spare width before any new header is added.
                    double availableWidth = this.SelectedHeaderColumns.Sum(c => c.Width - 50);
                    int count = insertedModel.AvailableSubPrintColumns.Count();

                    double width = availableWidth / count;
                    if (width > 100)
                    {
                        width = 100;
                    }
                    else if (width <= 100 && width > 75)
                    {
                        width = 75;
                    }
                    else
                    {
                        width = 50;
                    }

                    foreach (var printColumnModel in insertedModel.AvailableSubPrintColumns)
                    {
                        column = new PrintHeaderColumnModel(this, printColumnModel.ColumnData);
                        // Each new header asks for the snapped width and gets whatever
                        // CreateWidthInSelectedHeaders frees from the headers already there.
                        column.Width = this.CreateWidthInSelectedHeaders(width);
                        this.SelectedHeaderColumns.Insert(index, column);
                        // Advancing the index keeps the sub-columns in their own order, all placed
                        // before the target.
                        index++;
                    }
                }
                else
                {
                    // The column is detached from its current parent before it becomes a header.
                    this.RemovePrintColumnFromParent(insertedModel);

                    int index = this.SelectedHeaderColumns.IndexOf(modelToInsertAt);
                    PrintHeaderColumnModel column = new PrintHeaderColumnModel(this, insertedModel.ColumnData);
                    column.Width = this.CreateWidthInSelectedHeaders(100);
                    this.SelectedHeaderColumns.Insert(index, column);
                }
            }
            else if (insertedModelObj is PrintColumnModel)
            {
                PrintColumnModel insertedModel = insertedModelObj as PrintColumnModel;

                if (insertedModel.IsColumnGroup)
                {
                    // The whole group leaves the pool, and its sub-columns become headers.
                    this.AvailableColumns.Remove(insertedModel);

                    int index = this.SelectedHeaderColumns.IndexOf(modelToInsertAt);

                    double availableWidth = this.SelectedHeaderColumns.Sum(c => c.Width - 50);
                    int count = insertedModel.AvailableSubPrintColumns.Count();

                    double width = availableWidth / count;
                    if (width > 100)
                    {
                        width = 100;
                    }
                    else if (width <= 100 && width > 75)
                    {
                        width = 75;
                    }
                    else
                    {
                        width = 50;
                    }

                    foreach (var printColumnModel in insertedModel.AvailableSubPrintColumns)
                    {
                        PrintHeaderColumnModel column = new PrintHeaderColumnModel(this, printColumnModel.ColumnData);
                        column.Width = this.CreateWidthInSelectedHeaders(width);
                        this.SelectedHeaderColumns.Insert(index, column);
                        index++;
                    }
                }
                else
                {
                    this.RemovePrintColumnFromParent(insertedModel);

                    int index = this.SelectedHeaderColumns.IndexOf(modelToInsertAt);
                    PrintHeaderColumnModel column = new PrintHeaderColumnModel(this, insertedModel.ColumnData);
                    column.Width = this.CreateWidthInSelectedHeaders(100);
                    this.SelectedHeaderColumns.Insert(index, column);
                }
            }
        }

        /// <summary>
        /// Handles a drop onto a sub-column shown inside a selected group column. The dropped item
        /// joins that group and is placed at the target through InsertColumnAt. Only items from the
        /// target's own parent group are accepted.
        /// </summary>
        private void InsertModelAtPrintColumn(object modelToInsertAtObj, object insertedModelObj)
        {
            PrintColumnModel modelToInsertAt = modelToInsertAtObj as PrintColumnModel;

            if (insertedModelObj is PrintGroupColumnModel)
            {
                var insertedModel = insertedModelObj as PrintGroupColumnModel;
                if (insertedModel.IsColumnGroup)
                {
                    // A group entry is merged only when it is the target's parent group, and its
                    // sub-columns are then positioned at the target.
                    if (modelToInsertAt.ColumnGroupID == insertedModel.ID)
                    {
                        this.SelectedGroupColumns.Remove(insertedModel);
                        PrintGroupColumnModel groupColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == modelToInsertAt.ColumnGroupID && c.ContainsAvailableColumn(modelToInsertAt.ID));

                        foreach (var column in insertedModel.AvailableSubPrintColumns)
                        {
                            groupColumnModel.AddAvailableColumn(column.ID);
                            groupColumnModel.InsertColumnAt(modelToInsertAt, groupColumnModel.GetAvailableColumn(column.ID));
                        }
                    }
                }
                else if (insertedModel.ColumnGroupID == modelToInsertAt.ColumnGroupID)
                {
                    // A single-column group entry from the same parent is folded into the group
                    // column that holds the target.
                    PrintGroupColumnModel groupColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == modelToInsertAt.ColumnGroupID && c.ContainsAvailableColumn(modelToInsertAt.ID));
                    this.SelectedGroupColumns.Remove(insertedModel);

                    groupColumnModel.AddAvailableColumn(insertedModel.ID);
                    groupColumnModel.InsertColumnAt(modelToInsertAt, groupColumnModel.GetAvailableColumn(insertedModel.ID));
                }
            }
            else if (insertedModelObj is PrintHeaderColumnModel)
            {
                PrintHeaderColumnModel insertedModel = insertedModelObj as PrintHeaderColumnModel;

                // A header from the same parent group leaves the headers and is positioned inside
                // the target's group.
                if (insertedModel.ColumnGroupID == modelToInsertAt.ColumnGroupID)
                {
                    this.SelectedHeaderColumns.Remove(insertedModel);
                    Guid parentid = modelToInsertAt.ColumnGroupID;
                    PrintGroupColumnModel parentColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(modelToInsertAt.ID));                    
                    parentColumnModel.AddAvailableColumn(insertedModel.ID);
                    parentColumnModel.InsertColumnAt(modelToInsertAt, parentColumnModel.GetAvailableColumn(insertedModel.ID));
                }                
            }
            else if (insertedModelObj is PrintColumnModel)
            {
                PrintColumnModel insertedModel = insertedModelObj as PrintColumnModel;

                if (insertedModel.ColumnGroupID == modelToInsertAt.ColumnGroupID)
                {
                    Guid parentid = modelToInsertAt.ColumnGroupID;
                    // If no selected group holds the target, the drop is ignored.
                    PrintGroupColumnModel parentColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(modelToInsertAt.ID));
                    if (parentColumnModel == null)
                    {
                        return;
                    }

                    PrintGroupColumnModel oldGroupColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(insertedModel.ID));
                    if (oldGroupColumnModel != null)
                    {
                        // Within the same group nothing needs removing. InsertColumnAt below only
                        // reorders.
                        if (parentColumnModel != oldGroupColumnModel)
                        {
                            oldGroupColumnModel.RemoveAvailableColumn(insertedModel.ID);
                        }
                    }
                    else
                    {
                        // Coming from the pool, the column leaves its pool group, and the pool
                        // group is removed once empty.
                        PrintColumnModel parentPrintColumn = this.AvailableColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(insertedModel.ID));
                        if (parentPrintColumn != null)
                        {
                            parentColumnModel.AddAvailableColumn(insertedModel.ID);

                            parentPrintColumn.RemoveAvailableColumn(insertedModel.ID);
                            if (parentPrintColumn.AvailableSubPrintColumns.Count == 0)
                            {
                                this.AvailableColumns.Remove(parentPrintColumn);
                            }
                        }
                    }

                    parentColumnModel.AddAvailableColumn(insertedModel.ID);
                    parentColumnModel.InsertColumnAt(modelToInsertAt, parentColumnModel.GetAvailableColumn(insertedModel.ID));
                }
            }

            this.OnPropertyChanged("SelectedGroupColumns");
        }

        /// <summary>
        /// Core move without notification. Group columns and single columns follow separate paths:
        /// each first leaves its current place, then enters the named collection. movedata, when
        /// given, fixes the width of new headers.
        /// </summary>
        private void MovePrintColumnToCollection_Internal(object columnModelObj, string collectionName, MoveColumnData movedata = null)
        {
            PrintColumnModel columnModel = columnModelObj as PrintColumnModel;
            if (columnModel.ColumnData.IsColumnGroup)
            {
                int indexInAvailable = this.AvailableColumns.IndexOf(columnModel);
                if (indexInAvailable >= 0)
                {
                    // A group in the pool is removed only when it goes to the headers. Moved to
                    // the groups, it stays in the pool so its sub-columns remain available.
                    if (collectionName == "SelectedHeaderColumns")
                    {
                        this.AvailableColumns.RemoveAt(indexInAvailable);
                    }
                }
                else
                {
                    PrintGroupColumnModel printColumn = columnModelObj as PrintGroupColumnModel;
                    if (printColumn != null)
                    {
                        int indexInAvailableGrp = this.SelectedGroupColumns.IndexOf(printColumn);
                        if (indexInAvailableGrp >= 0)
                        {
                            this.SelectedGroupColumns.RemoveAt(indexInAvailableGrp);
                            this.OnPropertyChanged("SelectedGroupColumns");
                        }
                    }
                }

                switch (collectionName)
                {
                    case "AvailableColumns":
                        // Returning a group merges its sub-columns into an existing pool entry, or
                        // creates an entry listing exactly those sub-columns.
                        PrintColumnModel printHeaderModelInAvailable = this.AvailableColumns.FirstOrDefault(c => c.ID == columnModel.ID);
                        if (printHeaderModelInAvailable == null)
                        {
                            PrintColumnModel printColumnModel = new PrintColumnModel(this, columnModel.ColumnData);
                            printColumnModel.ClearAvailableColumns();

                            printColumnModel.AddRangeAvailableColumn(
                                (from c in columnModel.AvailableSubPrintColumns
                                 select c.ID).ToArray());
                            this.AvailableColumns.Add(printColumnModel);
                        }
                        else
                        {
                            printHeaderModelInAvailable.AddRangeAvailableColumn(
                                (from c in columnModel.AvailableSubPrintColumns
                                 select c.ID).ToArray());
                        }

                        break;
                    case "SelectedHeaderColumns":
                        // Computed once, before any sub-column is added, for use when the headers
                        // start empty.
                        double columnWidth = this.GetAvailableWidthOfSubPrintColumn(columnModel);
                        // If no headers existed before the move, every sub-column takes the same
                        // snapped width without shrinking anything.
                        bool notHaveColumns = this.SelectedHeaderColumns.Count() == 0;
                        foreach (var c in columnModel.AvailableSubPrintColumns)
                        {
                            PrintHeaderColumnModel printheaderColumnModel = new PrintHeaderColumnModel(this, c.ColumnData);
                            if (movedata != null)
                            {
                                printheaderColumnModel.Width = movedata.Width;
                            }
                            else if (notHaveColumns)
                            {
                                printheaderColumnModel.SetWidthWithoutResizingNeighbours(columnWidth);
                            }
                            else
                            {
                                // Otherwise each sub-column recomputes its snapped width and takes
                                // that space from the headers already present.
                                columnWidth = this.GetAvailableWidthOfSubPrintColumn(columnModel);
                                columnWidth = this.CreateWidthInSelectedHeaders(columnWidth);
                                printheaderColumnModel.SetWidthWithoutResizingNeighbours(columnWidth);
                            }

                            this.SelectedHeaderColumns.Add(printheaderColumnModel);
                        }
                        
                        break;
                    case "SelectedGroupColumns":
                        PrintGroupColumnModel printGroupColumnModel = new PrintGroupColumnModel(this, columnModel.ColumnData);
                        // The new group column starts with no sub-columns. Callers such as
                        // AddPrintColumnToSelectedGroup add them afterwards.
                        printGroupColumnModel.ClearAvailableColumns();
                        this.SelectedGroupColumns.Add(printGroupColumnModel);
                        this.OnPropertyChanged("SelectedGroupColumns");
                        break;
                    // Unknown collection names put a copy of the group back in the pool.
                    default: 
                        PrintColumnModel printColumnModelError = new PrintColumnModel(this, columnModel.ColumnData);
                        this.AvailableColumns.Add(printColumnModelError);
                        break;
                }
            }
            else
            {
                // Find parent
                Guid parentid = columnModel.ColumnGroupID;
                // The first source checked is the pool group that still lists this column.
                PrintColumnModel parent = this.AvailableColumns.FirstOrDefault(
                    c => c.ID == parentid && c.ContainsAvailableColumn(columnModel.ID));
                // RemoveAvailableColumn returns whether the column was actually listed and
                // removed. Only then is the column placed in the target collection.
                if (parent != null && parent.RemoveAvailableColumn(columnModel.ID))
                {
                    if (parent.AvailableSubPrintColumns.Count == 0)
                    {
                        this.AvailableColumns.Remove(parent);
                    }

                    this.AddPrintColumnToCollection(collectionName, parent, columnModel, movedata);
                }
                else
                {
                    // The second source checked is the headers.
                    PrintHeaderColumnModel printHeaderColumnModel = this.SelectedHeaderColumns.FirstOrDefault(c => c.ID == columnModel.ID);
                    if (printHeaderColumnModel != null)
                    {
                        // The parent group comes from a fresh run of printColumns and supplies the
                        // group data if the column returns to the pool.
                        PrintColumnModel parent1 = this.printColumns.FirstOrDefault(c => c.ID == parentid);
                        if (parent1 != null)
                        {
                            this.SelectedHeaderColumns.Remove(printHeaderColumnModel);

                            // The removed header's width is shared evenly among the remaining
                            // headers. Example: removing 120 px with 3 headers left adds 40 px to
                            // each.
                            double belongedWidth = printHeaderColumnModel.Width / this.SelectedHeaderColumns.Count;
                            foreach (var header in this.SelectedHeaderColumns)
                            {
                                header.SetWidthWithoutResizingNeighbours(header.Width + belongedWidth);
                            }

                            this.AddPrintColumnToCollection(collectionName, parent1, printHeaderColumnModel, movedata);
                        }
                    }
                    else
                    {
                        // Parent of this column
                        PrintGroupColumnModel groupParent = this.SelectedGroupColumns.FirstOrDefault(
                            c => c.ID == parentid && c.ContainsAvailableColumn(columnModel.ID));
                        // The third source checked is a selected group column's sub-column list.
                        if (groupParent != null)
                        {
                            if (groupParent.RemoveAvailableColumn(columnModel.ID))
                            {
                                this.AddPrintColumnToCollection(collectionName, groupParent, columnModel, movedata);
                            }                      
                        }

                        // The last source checked is the column standing as a group column of its
                        // own.
                        PrintGroupColumnModel printGroupColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == columnModel.ID);
                        if (printGroupColumnModel != null)
                        {
                            PrintColumnModel parent2 = this.printColumns.FirstOrDefault(c => c.ID == parentid);
                            if (parent2 != null)
                            {
                                this.SelectedGroupColumns.Remove(printGroupColumnModel);
                                this.AddPrintColumnToCollection(collectionName, parent2, printGroupColumnModel, movedata);
                                this.OnPropertyChanged("SelectedGroupColumns");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches a single column from wherever it sits: its pool group, a selected group's
        /// sub-column list, or its own group column. The method returns early only when the pool
        /// group becomes empty or a selected group gave up the column. A pool group that still has
        /// sub-columns left does not end the search.
        /// </summary>
        private void RemovePrintColumnFromParent(PrintColumnModel column)
        {
            Guid parentid = column.ColumnGroupID;
            Guid columnid = column.ID;
            
           PrintColumnModel parentInAvailableCols = this.AvailableColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(columnid));
            if (parentInAvailableCols != null)
            {
                parentInAvailableCols.RemoveAvailableColumn(columnid);
                if (parentInAvailableCols.AvailableSubPrintColumns.Count == 0)
                {
                    this.AvailableColumns.Remove(parentInAvailableCols);
                    return;
                }
            }

            PrintGroupColumnModel printGroupColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == parentid && c.ContainsAvailableColumn(columnid));
            if (printGroupColumnModel != null)
            {
                printGroupColumnModel.RemoveAvailableColumn(columnid);

                return;
            }

            printGroupColumnModel = this.SelectedGroupColumns.FirstOrDefault(c => c.ID == columnid);
            if (printGroupColumnModel != null)
            {
                this.SelectedGroupColumns.Remove(printGroupColumnModel);
            }
        }

        /// <summary>
        /// Carries an explicit width for a header created by a move. When it is present, the new
        /// header uses this width instead of taking space from its neighbours.
        /// </summary>
        public class MoveColumnData
        {
            public double Width { get; set; }
        }
    }
}
