/*
 * Pop-up list for picking one activity type. Once its content is ready, it loads the parent's
 * activities grouped by context type and applies the event, category and time-slot filters given
 * to the constructor. It then narrows the shown rows by the text typed in the filter box.
 * allActivities holds the full filtered set, and dataGridVar holds the rows currently shown,
 * rebuilt by selData on every text change. Keys are handled at the control level while focus stays
 * in the filter box; Enter, a double-click or Escape closes the window with the picked Activity, a
 * FreeTimeBlock or null.
 */
#region using directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using cz.valvivex.com.EBooking;
using CxControls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Animation;
#endregion

namespace EBooking.UserControls
{
    /// <summary>
    /// Lets an ActivityWrapper ask its containing list whether it ends a run of rows of one context
    /// type.
    /// </summary>
    public interface IActivityWrapperParent
    {
        bool IsActivityLastInGroup(ActivityWrapper activity);
    }

    /// <summary>
    /// Interaction logic for ActivityTypesSearch.xaml
    /// </summary>
    public partial class ActivityTypesSearch : UserControl, IActivityWrapperParent
    {
        /// <summary>
        /// Rows currently shown in the grid, kept in an observable collection so that Clear and Add
        /// in selData update the grid directly.
        /// </summary>
        private ObservableCollection<ActivityWrapper> dataGridVar = new ObservableCollection<ActivityWrapper>();
        /// <summary>
        /// Full list after the constructor's filters; it is replaced only in initData, and typing
        /// filters from it into dataGridVar.
        /// </summary>
        private List<ActivityWrapper> allActivities = new List<ActivityWrapper>(); 
        private IActivityTypesSearchModelParent parent = null;
        private Guid? calendarId = null;
        private bool privateEventOnly = false;
        /// <summary>
        /// Number of rows moved by PageUp and PageDown.
        /// </summary>
        private int visiblRrowNum = 21;
        private bool filterByCategory = false;       
        private bool isEventSearch = false;
        private bool displayOnlySelActionWH = false;
        private bool displayFreeTimeBlocksAsActivities = false;
        /// <summary>
        /// Stays 0 when the constructor receives a null category.
        /// </summary>
        private int category;

        public ActivityTypesSearch(IActivityTypesSearchModelParent parent, bool isEventSearch, bool filterByCategory, int? category, Guid? calendarId, bool privateEventOnly, bool displayOnlySelActionWH, bool displayFreeTimeBlocksAsActivities)
        {
            this.privateEventOnly = privateEventOnly;
            this.calendarId = calendarId;
            this.isEventSearch = isEventSearch;
            this.filterByCategory = filterByCategory;
            this.displayOnlySelActionWH = displayOnlySelActionWH;
            this.displayFreeTimeBlocksAsActivities = displayFreeTimeBlocksAsActivities;
            if (category != null)
            {
                this.category = (int)category;
            }
            // Fields are set before InitializeComponent, but the grid's DataContext can only be
            // set after it, once dataGrid exists; the grid's ItemsSource binds to that collection.
            InitializeComponent();

            this.parent = parent;
            dataGrid.DataContext = dataGridVar;
        }

        public bool IsActivityLastInGroup(ActivityWrapper activity)
        {
            // True only when the next shown row has a different context type. For rows TimeSlot,
            // TimeSlot, FreeTimeBlock, the second row gives true and the first and last give
            // false, as do activities not in the shown list.
            bool res = false;
            int actInd = this.dataGridVar.IndexOf(activity);
            if (actInd >= 0)
            {
                if ((actInd + 1) == this.dataGridVar.Count)
                {
                    res = false;
                }
                else if (this.dataGridVar.ElementAt(actInd + 1).ContextType != activity.ContextType)
                {
                    res = true;
                }
            }
            return res;
        }        

        private void activitySelected()
        {
            if (this.dataGrid != null && this.dataGrid.SelectedItem is ActivityWrapper && this._IsMyWndReady())
            {
                ActivityWrapper act = (ActivityWrapper)(this.dataGrid.SelectedItem);
                if (act!=null)
                {

                    // A free time block is returned as the FreeTimeBlock generated with the same
                    // ID, or null if none matches, instead of as the wrapped Activity.
                    if(act.ContextType == ActivityContextType.SELECTED_FREE_TIME_BLOCKS)
                    {
                        var freeTimeBlock = FreeTimeBlock.GenerateFreeTimeBlocks().FirstOrDefault(item => item.ID == act.ID);
                        this._QuitMyWnd(freeTimeBlock);
                    }
                    else                    
                    this._QuitMyWnd(act.Activity);
                }                
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is consumed by default. Only keys not listed below, or any key while the
            // list is empty, go on to the filter box.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                if (this._IsMyWndReady())
                    this._QuitMyWnd(null);
            }
            else
            {
                if (this.dataGridVar.Count == 0)
                {
                    e.Handled = false;
                    return;
                }                    

                if (e.Key == Key.Down)
                {
                    int selInd = dataGrid.SelectedIndex;
                    // Down stops at the last row; with no selection (-1) it moves to row 0.
                    if (this.dataGridVar.Count - 1 > selInd)
                    {
                        selInd++;
                    }
                    dataGrid.SelectedIndex = selInd;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
                else if (e.Key == Key.Up)
                {
                    int selInd = dataGrid.SelectedIndex;
                    // Up stops at row 0 and leaves an index of -1 unchanged.
                    if (selInd > 0)
                    {
                        selInd--;
                    }
                    dataGrid.SelectedIndex = selInd;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);                   
                }
                else if (e.Key == Key.PageUp)
                {
                    int selInd = dataGrid.SelectedIndex;
                    // With 21 rows per page, index 30 goes to 9, and index 5 is clamped to 0.
                    selInd -= visiblRrowNum;
                    if (selInd < 0)
                    {
                        selInd = 0;
                    }
                    dataGrid.SelectedIndex = selInd;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);                    
                }
                else if (e.Key == Key.PageDown)
                {
                    int selInd = dataGrid.SelectedIndex;
                    selInd += visiblRrowNum;
                    // With 40 rows, index 30 plus 21 gives 51, which is clamped to the last row,
                    // 39.
                    if (selInd >= this.dataGridVar.Count)
                    {
                        selInd = this.dataGridVar.Count - 1;
                    }
                    dataGrid.SelectedIndex = selInd;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
                else if (e.Key == Key.End)
                {
                    dataGrid.SelectedIndex = this.dataGridVar.Count - 1;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);                    
                }
                else if (e.Key == Key.Home)
                {
                    dataGrid.SelectedIndex = 0;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);                   
                }
                else if (e.Key == Key.Enter)
                {
                    this.activitySelected();
                }
                else
                {
                    e.Handled = false;
                }
            }            
        }

        private void CxContent_IsReadyChanged(object sender, RoutedEventArgs e)
        {
            // Data is loaded only when the content reports IsReady as true; a change to false does
            // nothing.
            if (((IsReadyChangedEventArgs)e).IsReady)
            {
                this.initData();
            }
        }

        private void initData()
        {
            var activitiesDictionary = this.parent.GetCurrentContextActivities();

            // Free time blocks are added from the parent only when requested and only if the
            // parent's dictionary has no such group yet; they are added to the dictionary the
            // parent returned.
            if (this.displayFreeTimeBlocksAsActivities && !activitiesDictionary.ContainsKey(ActivityContextType.SELECTED_FREE_TIME_BLOCKS))
            { 
                Activity[] actFreeTimeBlock = this.parent.GetUserSelectedFreeTimeBlocksAsActivities();
                activitiesDictionary.Add(ActivityContextType.SELECTED_FREE_TIME_BLOCKS, actFreeTimeBlock);
            }

            // Groups are ordered by context type and each group's activities by label, so rows of
            // one type stay together as IsActivityLastInGroup expects. An event search keeps only
            // activities with IsNoPatEvent.
            this.allActivities = activitiesDictionary.OrderBy(kv => kv.Key)
                .Select(kv => new KeyValuePair<ActivityContextType, Activity[]>(kv.Key, kv.Value.OrderBy(a => { return a.Label; }).ToArray()))
                .SelectMany(
                    kv => kv.Value.Where(
                        a => !this.isEventSearch || a.IsNoPatEvent
                    ).Select(a =>
                        new ActivityWrapper(a, kv.Key, this)
                    )
                ).ToList();

            if (filterByCategory)
            {
                List<ActivityWrapper> allCatActivities = new List<ActivityWrapper>();
                foreach (ActivityWrapper activity in allActivities)
                {
                    int actCat = 0;
                    try
                    {
                        // The category is taken from the colour's string form with its first four
                        // characters removed. A failed parse leaves 0. A string shorter than four
                        // characters makes Remove throw; this is caught and traced, also leaving
                        // 0, so such activities match only category 0.
                        Int32.TryParse(activity.Color.ToString().Remove(0, 4), out actCat);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Fail to parse colorFace to int" + ex);
                    }
                    if (actCat == category)
                    {
                        allCatActivities.Add(activity);
                    }
                }
                allActivities = allCatActivities;
            }

            if (displayOnlySelActionWH)
            {
                List<ActivityWrapper> onlyWAHActivities = new List<ActivityWrapper>();
                // Keeps only time-slot rows; this filter is applied after the category filter.
                onlyWAHActivities = allActivities.Where(aw => aw.ContextType == ActivityContextType.CURRENT_TIME_SEGMENT).ToList();
                allActivities = onlyWAHActivities;
            }

            // Shows every row, selects the first and puts focus in the filter box so that typing
            // starts filtering at once.
            selData("");
            this.dataGrid.SelectedIndex = 0;            
            this.filterTb.Focus();
        }

        private void filterTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchFragment = this.filterTb.Text;
            this.selData(searchFragment);            
        }

        private void selData(string searchFragment)
        {
            this.dataGridVar.Clear();
            foreach (ActivityWrapper act in allActivities)
            {
                if (!string.IsNullOrEmpty(searchFragment))
                {
                    int pos = -1;
                    try
                    {
                        // The label is encoded with the ISO-8859-8 code page and the bytes are
                        // read back as UTF-8. Any exception leaves pos at -1, so the plain match
                        // on the original label decides.
                        byte[] buf = Encoding.GetEncoding("ISO-8859-8").GetBytes(act.Label);
                        pos = Encoding.UTF8.GetString(buf).IndexOf(searchFragment, StringComparison.InvariantCultureIgnoreCase);
                    }
                    catch { }

                    // A row is kept if either form contains the fragment, ignoring case under the
                    // invariant culture; an empty fragment keeps every row.
                    if (pos < 0 && act.Label.IndexOf(searchFragment, StringComparison.InvariantCultureIgnoreCase) < 0)
                        continue;                        
                }
                this.dataGridVar.Add(act);
            }

            // Every change of the filter text moves the selection back to the first row; with no
            // rows, nothing is scrolled.
            this.dataGrid.SelectedIndex = 0;
            if (this.dataGrid.SelectedItem!=null) this.dataGrid.ScrollIntoView(this.dataGrid.SelectedItem);
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
                this._QuitMyWnd(null);
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.activitySelected();
        }

        private void dataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus is sent back to the filter box so typed characters keep reaching it, while
            // PreviewKeyDown handles navigation.
            this.filterTb.Focus();
        }       
    }
}
