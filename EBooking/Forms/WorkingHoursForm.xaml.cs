/*
 * Lets staff keep a calendar's working-hour definitions for one weekday. Choosing a day loads that
 * day's segments from the data manager and groups them by start date and repetition into sets,
 * which the grid shows newest first. Selecting a set copies its segments twice: into origDefList
 * as a snapshot and into segDataList as the working list. setVisualSegments then draws one
 * TimeSegVElement per non-cancelled segment, and ActiveSeg/ActiveVSeg pair the segment being
 * edited with its visual. Detail controls write into ActiveSeg, the flags isNewDefinition,
 * isEditAllowed and isEditedItemFresh decide what is enabled, and saving sends segDataList to
 * SetWorkingHoursDefs; deletions mark segments Canceled rather than removing them.
 */
using CalendarCntl;
using CxControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EBooking.Forms
	{
	public partial class WorkingHoursForm : UserControl
		{
		/// <summary>
		/// Supplies the brush definition table that prepFacesCollection turns into the colour
		/// choices.
		/// </summary>
		private CalendarBrushes calendarBrushes;
		/// <summary>
		/// Bound to the grid through DataContext in loadData, so a grid row index is also an index
		/// here; many handlers rely on this through dataGrid.SelectedIndex.
		/// </summary>
		private ObservableCollection<TimeSegDefsSet> dataGridVar = new ObservableCollection<TimeSegDefsSet>();
		/// <summary>
		/// Weekday being shown; addSegment stamps it onto new segments.
		/// </summary>
		private DayOfWeek dayType = DateTime.Now.DayOfWeek;
		/// <summary>
		/// Grid row being created or edited, or -1 when there is none; dataGrid_SelectionChanged
		/// leaves edit mode when the selection moves to another row.
		/// </summary>
		private int editedRow = -1;
		/// <summary>
		/// Segment shown in the detail controls; every detail handler writes into it.
		/// </summary>
		public cz.valvivex.com.EBooking.TimeSegmentDef ActiveSeg;
		/// <summary>
		/// Visual element of ActiveSeg. setVisualSegments resets it to null, and saveTextBoxData
		/// does nothing while it is null.
		/// </summary>
		public TimeSegVElement ActiveVSeg;
		/// <summary>
		/// Colour choices indexed by the TimeSegmentFace value, so updateForm can use a segment's
		/// Color directly as the index.
		/// </summary>
		private AppoimtmentFaceItem[] faces;
		/// <summary>
		/// Last detail text box that got focus; timeSegment_Click validates and saves it once and
		/// then clears it.
		/// </summary>
		private CxTextBox focusedTB;
		/// <summary>
		/// True while a blocked segment covers the whole day; keeps the time boxes disabled and
		/// stops setVisualSegments from adding the plus label.
		/// </summary>
		private bool isAllDayDefinition;
		/// <summary>
		/// Set once the user has agreed to edit an existing definition; most handlers return early
		/// unless this or isNewDefinition is set.
		/// </summary>
		private bool isEditAllowed;
		/// <summary>
		/// True when the edited definition starts on the first day of the current month or later;
		/// such a definition may have its segment types changed.
		/// </summary>
		private bool isEditedItemFresh;
		/// <summary>
		/// True while an unsaved definition is being built.
		/// </summary>
		private bool isNewDefinition;
		/// <summary>
		/// Sets grouped by loadData, in the same order as dataGridVar, so loadData can read them by
		/// grid index.
		/// </summary>
		private List<TimeSegDefsSet> listOfDefs = new List<TimeSegDefsSet>();
		/// <summary>
		/// Set after a successful save; closeBt_Click then passes "WorkingHours" to _QuitMyWnd
		/// instead of an empty string.
		/// </summary>
		private bool modified;
		/// <summary>
		/// Copies of the segments as loaded. They go out as the second argument of
		/// SetWorkingHoursDefs only when the start date is unchanged and the definition is not new,
		/// and the list is cleared whenever a new definition begins so no old segments are sent.
		/// </summary>
		private List<cz.valvivex.com.EBooking.TimeSegmentDef> origDefList = new List<cz.valvivex.com.EBooking.TimeSegmentDef>();
		private IWorkingHoursModelParent parent;
		/// <summary>
		/// Colours of the plus label when pressed (text and background) and when the mouse is over
		/// it.
		/// </summary>
		private SolidColorBrush plusBtFrHiBrush = new SolidColorBrush(Color.FromRgb(29, 44, 65));
		private SolidColorBrush plusBtHighLightBrush = new SolidColorBrush(Color.FromRgb(193, 214, 247));
		private SolidColorBrush plusBtMouseOverBrush = new SolidColorBrush(Color.FromRgb(102, 155, 236));
		/// <summary>
		/// Start date of the set when it was selected; if saving finds a different startDate, the
		/// segments get new Ids and no originals are sent.
		/// </summary>
		private DateTime prevStartDate;
		private cz.valvivex.com.EBooking.RepeatPeriod repetition;
		/// <summary>
		/// Working list of the selected set, ordered by BeginTime after loading. Neighbours are
		/// found by list position, and cancelled entries stay in place.
		/// </summary>
		private List<cz.valvivex.com.EBooking.TimeSegmentDef> segDataList = new List<cz.valvivex.com.EBooking.TimeSegmentDef>();
		private Guid segmentGuid = Guid.Empty;
		private DateTime startDate;
		/// <summary>
		/// Builds the controls in the empty layout; data is loaded later, when CxContent reports
		/// ready. Users without the SaveWorkingHoursDef role for the top calendar get the list
		/// buttons and the segment area disabled and the save button hidden.
		/// parent.TopSelectedCalendar must already be set here.
		/// </summary>
		public WorkingHoursForm(CalendarBrushes calendarBrushes, IWorkingHoursModelParent parent)
			{
			InitializeComponent();
			this.parent = parent;
			this.calendarBrushes = calendarBrushes;
			noWorkingHours(true);

			// When the grid itself, not one of its rows, takes keyboard focus, focus moves into
			// the selected row (or the first row) so arrow keys work on rows at once.
			// ContainerFromItem returns null for a row that has not been generated yet, hence the
			// null check.
			this.dataGrid.IsKeyboardFocusedChanged += (sender, ev) =>
			{
				if (sender is DataGrid && ((sender as DataGrid).Items.Count > 0) && (sender as DataGrid).IsKeyboardFocused
					&& (sender as DataGrid).IsKeyboardFocusWithin)
					{
					DataGridRow dataGridRowUse = (DataGridRow)((sender as DataGrid).ItemContainerGenerator.ContainerFromItem((sender as DataGrid).SelectedItem ?? (sender as DataGrid).Items[0]));
					if (dataGridRowUse != null)
						{
						dataGridRowUse.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						}
					}
			};

			if (!permissionManger.IsLoggedUserInRole(EbookingContract.PermissionRole.WorkingHoursCalendarContributor, null, null, parent.TopSelectedCalendar.Id).Successful)
				{
				buttonsPanel.IsEnabled = false;
				ScrollView.IsEnabled = false;
				saveBt.Visibility = Visibility.Hidden;
				}
			}

		/// <summary>
		/// Data access comes from the parent; permissionManger below returns the same object
		/// through its permission interface.
		/// </summary>
		private IWorkingHoursDataManager dataManager
			{
			get
				{
				return this.parent.WorkingHoursDataManager;
				}
			}

		private IClientPermissionManager permissionManger
			{
			get
				{
				return this.parent.WorkingHoursDataManager;
				}
			}

		/// <summary>
		/// Begin time of the segment after dSeg in list order, or 23:55 when dSeg is last.
		/// Cancelled neighbours count. If dSeg is not in the list, IndexOf gives -1, so the first
		/// segment's begin time is returned, or 23:55 when the list is empty.
		/// </summary>
		public TimeSpan getNextSegBeginTime(cz.valvivex.com.EBooking.TimeSegmentDef dSeg)
			{
			int ind = segDataList.IndexOf(dSeg);
			if (ind < (segDataList.Count - 1))
				{
				return segDataList[ind + 1].BeginTime;
				}
			return new TimeSpan(23, 55, 00);
			}

		/// <summary>
		/// End time of the segment before dSeg in list order; a first segment, or one not in the
		/// list (IndexOf -1), gets zero. Cancelled neighbours count.
		/// </summary>
		public TimeSpan getPrevSegEndTime(cz.valvivex.com.EBooking.TimeSegmentDef dSeg)
			{
			int ind = segDataList.IndexOf(dSeg);
			if (ind > 0)
				{
				return segDataList[ind - 1].EndTime;
				}
			return new TimeSpan();
			}

		/// <summary>
		/// Adds a new row to the grid and makes it the edited one. With copyDefinition the current
		/// working segments are cloned; otherwise a single regular 8:00–13:00 segment with
		/// 15-minute units is made. Both branches set the date box to the first day of the current
		/// month and clear origDefList at the end, so saving sends no originals.
		/// </summary>
		private void addNewDefinition(bool copyDefinition)
			{
			if (copyDefinition)
				{
				var list = new List<cz.valvivex.com.EBooking.TimeSegmentDef>();
				foreach (cz.valvivex.com.EBooking.TimeSegmentDef s in this.segDataList)
					{
					cz.valvivex.com.EBooking.TimeSegmentDef nSd = new cz.valvivex.com.EBooking.TimeSegmentDef(s);
					// A fresh Id makes the copy save as new records instead of overwriting the
					// source set.
					nSd.Id = Guid.NewGuid();
					list.Add(nSd);
					}
				this.segDataList = list;
				// Needs at least one working segment; the new set takes its repetition from the
				// first copy.
				TimeSegDefsSet nDef = new TimeSegDefsSet(this.startDate, this.segDataList[0].Repetition);
				nDef.segDataList = this.segDataList;
				this.setActiveSeg(this.segDataList[0]);
				this.dataGridVar.Add(nDef);
				// setSelectedIndex marks the row as new and edited before it changes the
				// selection, so dataGrid_SelectionChanged keeps edit mode and defSelected reloads
				// segDataList as copies of nDef's list.
				this.setSelectedIndex(nDef, true);
				this.startDateTb.IsEnabled = true;
				// Only the box is changed here; the startDate field is updated by
				// startDateTb_IoFinished.
				this.startDateTb.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
				this.repeatCb.IsEnabled = true;
				this.startDateTb.Focus();
				this.updateForm(this.segDataList[0]);
				}
			else
				{
				TimeSegDefsSet nDef = new TimeSegDefsSet(this.startDate, this.repetition);
				cz.valvivex.com.EBooking.TimeSegmentDef nSd = new cz.valvivex.com.EBooking.TimeSegmentDef();
				nSd.Id = Guid.NewGuid();
				nSd.CalendarId = parent.TopSelectedCalendar.Id;
				nSd.DayType = getDayTypeFromCtrl();
				nSd.Type = cz.valvivex.com.EBooking.TimeSegmentType.Timed;
				nSd.StartDate = this.startDate;
				nSd.Repetition = this.getRepeatPeriodFromCtrl();
				nSd.BeginTime = new TimeSpan(8, 0, 0);
				nSd.EndTime = new TimeSpan(13, 0, 0);
				nSd.Color = cz.valvivex.com.EBooking.TimeSegmentFace.OpenNormal;
				nSd.Label = "";
				nSd.Note = "";
				nSd.UnitTime = 15;
				nDef.segDataList.Add(nSd);
				// The selection change below replaces segDataList with copies, so the form then
				// works on copies of this segment.
				this.segDataList.Add(nSd);
				this.setActiveSeg(nSd);
				this.dataGridVar.Add(nDef);
				this.setSelectedIndex(nDef, true);
				this.startDateTb.IsEnabled = true;
				this.startDateTb.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
				this.repeatCb.IsEnabled = true;
				// Repetition goes back to weekly after nSd has already taken the value shown in
				// the control.
				this.repetition = cz.valvivex.com.EBooking.RepeatPeriod.Weekly;
				this.repeatCb.Value = this.setRepeatPeriodToCtrl(this.repetition);
				this.startDateTb.Focus();
				this.updateForm(nSd);
				}
			// This succeeds because setSelectedIndex has already set isNewDefinition.
			this.setFormRightSideState(true);
			this.origDefList.Clear();
			}

		/// <summary>
		/// Inserts a new segment into segDataList, filling a gap. With seg null it goes after the
		/// last non-cancelled segment; with a visual it goes just before that visual's segment.
		/// Example: with 8:00–12:00 and 14:00–16:00, plus on the second inserts 12:00–14:00 at
		/// index 1, and the plain plus inserts 16:00–17:00 at the end. With setDataGrid the segment
		/// starts a new definition of its own.
		/// </summary>
		private void addSegment(TimeSegVElement seg, bool setDataGrid)
			{
			if (seg == null)
				{
				setFormRightSideState(true);
				}
			else
				{
				setFormRightSideState(true, seg);
				}
			cz.valvivex.com.EBooking.TimeSegmentDef nSd = new cz.valvivex.com.EBooking.TimeSegmentDef();
			nSd.Id = Guid.NewGuid();
			nSd.CalendarId = parent.TopSelectedCalendar.Id;
			nSd.DayType = this.dayType;
			nSd.Repetition = this.repetition;
			nSd.StartDate = this.startDate;
			int selectIndex = 0;

			TimeSpan beginTime;
			TimeSpan endTime;
			if (seg == null)
				{
				// No live segments, so the default 8:00–13:00 is used at index 0.
				if (getValidCountOfSegDataList() == 0)
					{
					beginTime = new TimeSpan(8, 0, 0);
					endTime = new TimeSpan(13, 0, 0);
					}
				else
					{
					// Finds the last non-cancelled segment; the new one follows it, so it is
					// placed before any trailing cancelled entries.
					for (int f = segDataList.Count - 1; f >= 0; f--)
						{
						if (!segDataList[f].Canceled)
							{
							selectIndex = f;
							break;
							}
						}
					selectIndex += 1;
					beginTime = segDataList[selectIndex - 1].EndTime;
					endTime = beginTime.Add(new TimeSpan(1, 0, 0));
					}
				}
			else
				{
				selectIndex = segDataList.IndexOf(seg.SegmentData);
				// Before the first segment the new one starts an hour before that segment's start
				// hour, with minutes dropped: a first segment at 8:30 gives 7:00–8:30.
				if (selectIndex == 0)
					{
					endTime = seg.SegmentData.BeginTime;
					beginTime = new TimeSpan(endTime.Hours - 1, 0, 0);
					}
				else
					{
					// Walks back to the nearest earlier non-cancelled segment; the new segment
					// starts where that one ends and ends where the clicked one begins.
					for (int f = selectIndex - 1; f >= 0; f--)
						{
						if (!segDataList[f].Canceled)
							{
							selectIndex = f;
							break;
							}
						}
					selectIndex += 1;
					beginTime = segDataList[selectIndex - 1].EndTime;
					endTime = seg.SegmentData.BeginTime;
					}
				}

			if (beginTime.TotalHours >= 24)
				{
				return;
				}

			if (endTime.Hours < 0)
				{
				return;
				}

			// Example: a first segment at 0:30 gives Hours -1, so the begin time is moved to 0:00.
			if (beginTime.Hours < 0)
				{
				beginTime = new TimeSpan(0, 0, 0);
				}

			if (endTime.TotalHours >= 24)
				{
				endTime = new TimeSpan(23, 59, 59);
				}

			nSd.BeginTime = beginTime;
			nSd.EndTime = endTime;

			segDataList.Insert(selectIndex, nSd);

			// A segment ending after 23:55 leaves no room for more, so the plus label is hidden.
			if (nSd.EndTime.CompareTo(new TimeSpan(23, 55, 00)) == 1)
				{
				this.plusBt.Visibility = Visibility.Hidden;
				}
			setActiveSeg(nSd);
			setVisualSegments();

			// Reached from the plus label when no segments are shown. The working list and
			// snapshot are cleared and nSd alone forms a new set at the end of the grid. Advancing
			// SelectedIndex fires dataGrid_SelectionChanged, which reloads segDataList as copies
			// of workDef's segment.
			if (setDataGrid)
				{
				this.segDataList.Clear();
				this.origDefList.Clear();
				TimeSegDefsSet workDef = new TimeSegDefsSet();
				workDef.StartDate = nSd.StartDate;
				workDef.Repetition = nSd.Repetition;

				workDef.segDataList.Add(nSd);

				dataGridVar.Add(workDef);
				dataGrid.SelectedIndex = dataGridVar.Count - 1;
				isNewDefinition = true;
				editedRow = dataGrid.SelectedIndex;
				this.setActiveSeg(nSd);
				startDateTb.IsEnabled = true;
				this.setRepetitionEnableState();
				this.startDateTb.Focus();
				this.updateForm(nSd);
				setFormRightSideState(true);
				}
			this.setVisualSegAddBtVisibility();
			}

		/// <summary>
		/// Turning on replaces the segment visuals with an all-day note and cuts the working list
		/// down to ActiveSeg alone, so only that segment is saved. Turning off restores the note
		/// text and redraws.
		/// </summary>
		private void allDayBlocked(bool mode)
			{
			if (mode)
				{
				segmentContainer.Children.Clear();
				noDefLabel.Text = "\nCelý den.";
				noDefLabel.Visibility = Visibility.Visible;
				segmentListLbl.Visibility = Visibility.Hidden;
				segDataList.Clear();
				segDataList.Add(this.ActiveSeg);
				}
			else
				{
				noDefLabel.Text = "Den bez pracovní doby.";
				noDefLabel.Visibility = Visibility.Hidden;
				segmentListLbl.Visibility = Visibility.Visible;
				this.setVisualSegments();
				}
			}

		/// <summary>
		/// Checking sets 0:00–23:59 through saveTextBoxData and locks the time boxes. Unchecking
		/// resets to 8:00–13:00 only when the span is still exactly 1439 minutes (23:59 minus
		/// 0:00); otherwise it returns before allDayBlocked runs.
		/// </summary>
		private void allDayChB_ValueChanged(object sender, RoutedEventArgs e)
			{
			if (!this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			if ((bool)allDayChB.Value)
				{
				beginTimeTb.IsEnabled = false;
				endTimeTb.IsEnabled = false;

				beginTimeTb.Value = new TimeSpan(00, 00, 00);
				saveTextBoxData(beginTimeTb);

				endTimeTb.Value = new TimeSpan(23, 59, 00);
				saveTextBoxData(endTimeTb);

				isAllDayDefinition = true;
				}
			else
				{
				if ((beginTimeTb.Value == null) || ((((TimeSpan)endTimeTb.Value) - (TimeSpan)beginTimeTb.Value).TotalMinutes != 1439))
					{
					return;
					}

				beginTimeTb.Value = new TimeSpan(8, 0, 0);
				saveTextBoxData(beginTimeTb);

				endTimeTb.Value = new TimeSpan(13, 0, 0);
				saveTextBoxData(endTimeTb);

				beginTimeTb.IsEnabled = true;
				endTimeTb.IsEnabled = true;
				isAllDayDefinition = false;
				}
			allDayBlocked((bool)allDayChB.Value);
			}

		/// <summary>
		/// The list value is parsed with int.Parse, which throws on text that is not a whole
		/// number.
		/// </summary>
		private void appointmentDuration_LostFocus(object sender, RoutedEventArgs e)
			{
			ActiveSeg.UnitTime = int.Parse(((CxListBox)sender).Value.ToString());
			}

		/// <summary>
		/// Blocked also checks and locks the online box, enables all-day, locks the repetition box
		/// and sets it to a single day. Unchecking returns the segment to Regular with weekly
		/// repetition. Either way, the final call pushes the repetition shown into the set and
		/// every working segment.
		/// </summary>
		private void blockedTypeChB_ValueChanged(object sender, RoutedEventArgs e)
			{
			if (!this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			if ((bool)blockedTypeChB.Value)
				{
				ActiveSeg.Type = cz.valvivex.com.EBooking.TimeSegmentType.Blocked;
				webTypeChB.IsEnabled = false;
				webTypeChB.Value = true;

				allDayChB.IsEnabled = true;
				repeatCb.IsEnabled = false;
				freeTypeChB.IsEnabled = false;
				appointmentDuration.IsEnabled = false;
				repeatCb.Value = this.setRepeatPeriodToCtrl(cz.valvivex.com.EBooking.RepeatPeriod.None);
				}
			else
				{
				if (ActiveSeg != null)
					{
					ActiveSeg.Type = cz.valvivex.com.EBooking.TimeSegmentType.Timed;
					}
				webTypeChB.IsEnabled = true;
				webTypeChB.Value = false;
				blockedTypeChB.IsEnabled = true;
				freeTypeChB.IsEnabled = true;
				appointmentDuration.IsEnabled = true;

				setRepetitionEnableState();

				allDayChB.IsEnabled = false;
				allDayChB.Value = false;
				repeatCb.Value = this.setRepeatPeriodToCtrl(cz.valvivex.com.EBooking.RepeatPeriod.Weekly);
				}
			repeatCb_LostFocus(repeatCb);
			}

		/// <summary>
		/// The tag passed to _QuitMyWnd is "WorkingHours" after at least one successful save and
		/// empty otherwise.
		/// </summary>
		private void closeBt_Click(object sender, RoutedEventArgs e)
			{
			// Quit only if my window is active.
			if (!this._IsMyWndReady())
				return;

			this._QuitMyWnd(modified ? "WorkingHours" : "");
			}

		private void colorSegmentCb_GotFocus(object sender, RoutedEventArgs e)
			{
			focusedTB = (CxTextBox)sender;
			}

		/// <summary>
		/// A face Id equals its index in faces (see prepFacesCollection), so it casts straight to
		/// TimeSegmentFace.
		/// </summary>
		private void colorSegmentCb_ValueChanged(object sender, RoutedEventArgs e)
			{
			int id = ((AppoimtmentFaceItem)((CxListBox)sender).Value).Id;
			ActiveSeg.Color = (cz.valvivex.com.EBooking.TimeSegmentFace)id;
			}

		/// <summary>
		/// Loading waits until the content is ready; initData sets the day box, and its
		/// ValueChanged handler loads the data.
		/// </summary>
		private void CxContent_IsReadyChanged(object sender, RoutedEventArgs e)
			{
			if (((IsReadyChangedEventArgs)e).IsReady)
				{
				this.initData();
				}
			}

		/// <summary>
		/// Clears the all-day state first. If the user was creating or editing and moves to another
		/// row, edit mode ends and the first segment of the new row is shown disabled; defSelected
		/// then replaces the working copies. Modify stays disabled on a row that is still new.
		/// </summary>
		private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
			{

			allDayChB.Value = false;
			this.isAllDayDefinition = false;

			int seldex = ((DataGrid)sender).SelectedIndex;
			if (this.isEditAllowed || this.isNewDefinition)
				{
				if (seldex != this.editedRow)
					{
					this.editedRow = -1;
					this.isEditAllowed = false;
					this.isEditedItemFresh = false;
					this.isNewDefinition = false;
					this.newBt.IsEnabled = true;
					// The selection becomes -1 when rows are removed or the grid is cleared.
					if (this.dataGrid.SelectedIndex == -1)
						{
						return;
						}
					this.setFormRightSideState(false, new TimeSegVElement(this.dataGridVar[this.dataGrid.SelectedIndex].segDataList[0]));

					this.setActiveSeg(this.dataGridVar[this.dataGrid.SelectedIndex].segDataList[0]);

					}
				}
			if (seldex > -1)
				{
				TimeSegDefsSet defSet = this.dataGridVar[seldex];
				this.defSelected(defSet);
				this.deleteBt.IsEnabled = true;
				if (this.isNewDefinition)
					{
					this.modifyBt.IsEnabled = false;
					}
				else
					{
					this.modifyBt.IsEnabled = true;
					}
				}
			}

		/// <summary>
		/// Reloads the chosen weekday's definitions, valid as of now.
		/// </summary>
		private void dayTypeCb_ValueChanged(object sender, RoutedEventArgs e)
			{
			dayType = getDayTypeFromCtrl();
			loadData(dayType, DateTime.Now);
			}

		private void debugBt_Click(object sender, RoutedEventArgs e)
			{
			Console.WriteLine("Debug clicked!");
			}

		/// <summary>
		/// Each segment is copied twice, into the origDefList snapshot and into the working list,
		/// so edits do not touch the set in the grid until it is saved. The set must hold at least
		/// one segment. A new definition keeps no snapshot.
		/// </summary>
		private void defSelected(TimeSegDefsSet def)
			{
			this.startDate = def.StartDate;
			this.startDateTb.Value = this.startDate;
			this.prevStartDate = this.startDate;
			this.repetition = def.Repetition;
			this.repeatCb.Value = this.setRepeatPeriodToCtrl(this.repetition);
			this.origDefList.Clear();
			this.segDataList = new List<cz.valvivex.com.EBooking.TimeSegmentDef>();
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segData in def.segDataList)
				{
				origDefList.Add(new cz.valvivex.com.EBooking.TimeSegmentDef(segData));
				segDataList.Add(new cz.valvivex.com.EBooking.TimeSegmentDef(segData));
				}

			this.setActiveSeg(segDataList[0]);
			if (isNewDefinition)
				{
				this.origDefList.Clear();
				}
			setVisualSegments();
			}

		/// <summary>
		/// A new unsaved row is only removed from the grid, and the first remaining row is
		/// selected. An existing set that started before now needs confirmation first, because its
		/// removal lets an older definition take effect. DateTime.Now includes the time of day, so
		/// a set starting today counts as started.
		/// </summary>
		private void deleteBt_Click(object sender, RoutedEventArgs e)
			{
			if (isNewDefinition)
				{
				this.origDefList.Clear();
				this.segDataList.Clear();
				dataGridVar.RemoveAt(dataGrid.SelectedIndex);
				if (dataGridVar.Count != 0)
					{
					dataGrid.SelectedIndex = 0;
					}
				return;
				}
			else if (dataGridVar[dataGrid.SelectedIndex].StartDate < System.DateTime.Now)
				{
				CxButton[] btns = new CxButton[] { CxButton.Yes, CxButton.No };
				string body = "Pozor, pokoušíte se smazat starší definici pracovní doby,\ndoporučujeme založit novou.\n\n" +
				"Při smazání aktuálně platné pracovní doby, začne platit doba se starším datem definice!" +
				"\nPokud potřebujete pro tento den zrušit ordinační dobu, vytvořte novou pracovní dobu a zvolte \ntyp segmentu Blokovaný.";
				// Show the dialog and move it to the bottom of the center of this form:
				CxButton action = (CxButton)this._ShowAsMessageBox("Přejete si smazat vybranou definici?", body, btns);

				// Deal with the user's choice:
				if ((action != null) && (action.SysName == CxButton.Yes.SysName))
					{
					deleteSelectedDefinition();
					}
				}
			else
				{
				deleteSelectedDefinition();
				}

			}

		/// <summary>
		/// Marks every segment Canceled both in the working list and in the grid's set, redraws
		/// (which shows the empty layout) and saves without asking, so the service receives the
		/// cancelled segments.
		/// </summary>
		private void deleteSelectedDefinition()
			{
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segEnt in segDataList)
				{
				segEnt.Canceled = true;
				}
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segEnt in dataGridVar[dataGrid.SelectedIndex].segDataList)
				{
				segEnt.Canceled = true;
				}

			setVisualSegments();
			saveBt_Click_Logic(false);
			}

		/// <summary>
		/// If the deleted segment is active, the next one in the list (else the previous one)
		/// becomes active, even if it is cancelled. Because defSelected works on copies, the
		/// segment is matched by Id in both the working list and the grid's set.
		/// </summary>
		private void delSegment(TimeSegVElement seg)
			{
			saveBt.IsEnabled = true;
			if (seg.SegmentData == this.ActiveSeg)
				{
				int segIndex = segDataList.IndexOf(seg.SegmentData);
				if (segIndex < (segDataList.Count - 1))
					{
					this.setActiveSeg(segDataList[segIndex + 1]);
					}
				else if (segIndex > 0)
					{
					this.setActiveSeg(segDataList[segIndex - 1]);
					}
				}
			seg.SegmentData.Canceled = true;
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segEnt in segDataList)
				{
				if (segEnt.Id == seg.SegmentData.Id)
					{
					segEnt.Canceled = true;
					}
				}
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segEnt in dataGridVar[dataGrid.SelectedIndex].segDataList)
				{
				if (segEnt.Id == seg.SegmentData.Id)
					{
					segEnt.Canceled = true;
					}
				}
			setVisualSegments();
			// setVisualSegments has just cleared ActiveVSeg, so this links the active segment to
			// its new visual again.
			setActiveSeg(ActiveSeg);
			this.setVisualSegAddBtVisibility();
			}

		/// <summary>
		/// Shows or hides all detail editors together.
		/// </summary>
		private void formVisibile(bool mode)
			{
			beginTimeTb.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			endTimeTb.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			allDayChB.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			ChbLabel.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			webTypeChB.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			freeTypeChB.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			blockedTypeChB.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			labelTb.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			colorSegmentCb.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			noteTb.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			appointmentDuration.Visibility = mode ? Visibility.Visible : Visibility.Hidden;
			}

		/// <summary>
		/// Free rules out online, blocked and all-day, so those boxes are locked while it is
		/// checked.
		/// </summary>
		private void freeTypeChB_ValueChanged(object sender, RoutedEventArgs e)
			{
			if (!this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			if ((bool)freeTypeChB.Value)
				{
				ActiveSeg.Type = cz.valvivex.com.EBooking.TimeSegmentType.Free;
				webTypeChB.IsEnabled = false;
				blockedTypeChB.IsEnabled = false;
				allDayChB.IsEnabled = false;
				}
			else
				{
				webTypeChB.IsEnabled = true;
				blockedTypeChB.IsEnabled = true;
				}
			}

		/// <summary>
		/// setVisualSegments compares this to the list size to see whether every segment is
		/// cancelled.
		/// </summary>
		private int getCanceledCount(List<cz.valvivex.com.EBooking.TimeSegmentDef> list)
			{
			int caCount = 0;
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segData in list)
				{
				if (segData.Canceled)
					{
					caCount++;
					}
				}
			return caCount;
			}

		/// <summary>
		/// Maps the day label in the box to a DayOfWeek; a null or unknown value gives today's
		/// weekday.
		/// </summary>
		private DayOfWeek getDayTypeFromCtrl()
			{
			string ctrlValue = (string)dayTypeCb.Value;
			if (ctrlValue == "Pondělí")
				{
				return DayOfWeek.Monday;
				}
			if (ctrlValue == "Úterý")
				{
				return DayOfWeek.Tuesday;
				}
			if (ctrlValue == "Středa")
				{
				return DayOfWeek.Wednesday;
				}
			if (ctrlValue == "Čtvrtek")
				{
				return DayOfWeek.Thursday;
				}
			if (ctrlValue == "Pátek")
				{
				return DayOfWeek.Friday;
				}
			if (ctrlValue == "Sobota")
				{
				return DayOfWeek.Saturday;
				}
			if (ctrlValue == "Neděle")
				{
				return DayOfWeek.Sunday;
				}
			return DateTime.Now.DayOfWeek;
			}

		/// <summary>
		/// Maps the repetition label to a RepeatPeriod; an unknown value gives weekly.
		/// </summary>
		private cz.valvivex.com.EBooking.RepeatPeriod getRepeatPeriodFromCtrl()
			{
			string ctrlValue = (string)repeatCb.Value;
			cz.valvivex.com.EBooking.RepeatPeriod ret = cz.valvivex.com.EBooking.RepeatPeriod.Weekly;
			if (ctrlValue == "Týdně")
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.Weekly;
				}
			if (ctrlValue == "Lichý týden")
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.Odd;
				}
			if (ctrlValue == "Sudý týden")
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.Even;
				}
			if (ctrlValue == "Žádné - pouze tento den")
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.None;
				}
			return ret;
			}

		/// <summary>
		/// Blocked is tested first because checking blocked also checks the online box; the order
		/// makes blocked win over online.
		/// </summary>
		private cz.valvivex.com.EBooking.TimeSegmentType getTypeSegmentFromCtrl()
			{
			if ((bool)blockedTypeChB.Value)
				{
				return cz.valvivex.com.EBooking.TimeSegmentType.Blocked;
				}
			if ((bool)freeTypeChB.Value)
				{
				return cz.valvivex.com.EBooking.TimeSegmentType.Free;
				}
			if ((bool)webTypeChB.Value)
				{
				return cz.valvivex.com.EBooking.TimeSegmentType.Web;
				}
			return cz.valvivex.com.EBooking.TimeSegmentType.Timed;
			}

		/// <summary>
		/// Counts non-cancelled segments in the working list; addSegment uses zero to choose its
		/// defaults.
		/// </summary>
		private int getValidCountOfSegDataList()
			{
			int count = 0;
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segData in segDataList)
				{
				if (!segData.Canceled)
					{
					count++;
					}
				}
			return count;
			}

		/// <summary>
		/// Faces must exist before any segment is shown, because updateForm indexes faces.
		/// </summary>
		private void initData()
			{
			this.prepFacesCollection();
			DateTime dt = DateTime.Now;
			this.dayType = dt.DayOfWeek;

			this.dayTypeCb.Value = this.setDayTypeToCtrl(this.dayType);
			}

		/// <summary>
		/// Fetches the segments valid at date for the weekday and groups them by equal StartDate
		/// and Repetition. Sets are sorted newest first and each set's segments by BeginTime.
		/// Example: (1 March, weekly, 8–12), (1 March, weekly, 13–17) and (1 January, odd, 9–11)
		/// give two sets, March above January. The first row is then selected and shown disabled.
		/// </summary>
		private void loadData(DayOfWeek day, DateTime date)
			{
			this.listOfDefs.Clear();
			this.segDataList.Clear();
			this.origDefList.Clear();

			List<cz.valvivex.com.EBooking.TimeSegmentDef> allCalEvents = dataManager.GetWorkingHoursDefs(day, parent.TopSelectedCalendar.Id, date, true);
			foreach (var calEntityDef in allCalEvents)
				{
				bool isInList = false;
				foreach (TimeSegDefsSet defSetDyn in this.listOfDefs)
					{
					if ((defSetDyn.StartDate == calEntityDef.StartDate) && (defSetDyn.Repetition == calEntityDef.Repetition))
						{
						defSetDyn.segDataList.Add(calEntityDef);
						isInList = true;
						break;
						}
					}
				if (!isInList)
					{
					TimeSegDefsSet defDyn = new TimeSegDefsSet();
					defDyn.StartDate = calEntityDef.StartDate;
					defDyn.Repetition = calEntityDef.Repetition;
					defDyn.segDataList.Add(calEntityDef);
					// Only the first segment of each group enters segDataList; selecting a row
					// replaces the list anyway.
					this.segDataList.Add(calEntityDef);
					this.listOfDefs.Add(defDyn);
					}
				}

			this.listOfDefs.Sort(delegate (TimeSegDefsSet x, TimeSegDefsSet y)
			{
				return DateTime.Compare(y.StartDate, x.StartDate);
			});

			this.dataGridVar.Clear();
			foreach (TimeSegDefsSet defIn in this.listOfDefs)
				{
				defIn.segDataList.Sort(delegate (cz.valvivex.com.EBooking.TimeSegmentDef x, cz.valvivex.com.EBooking.TimeSegmentDef y)
				{
					return TimeSpan.Compare(x.BeginTime, y.BeginTime);
				});
				this.dataGridVar.Add(defIn);
				}

			dataGrid.DataContext = dataGridVar;
			this.dataGrid.Focus();
			// No sets: the date defaults to the first day of date's month, with weekly repetition,
			// and the empty layout is shown.
			if (this.listOfDefs.Count == 0)
				{
				this.startDate = new DateTime(date.Year, date.Month, 1);
				this.startDateTb.Value = this.startDate;
				this.prevStartDate = this.startDate;
				this.repetition = cz.valvivex.com.EBooking.RepeatPeriod.Weekly;
				this.repeatCb.Value = this.setRepeatPeriodToCtrl(this.repetition);
				this.setVisualSegments();
				}
			else
				{
				int selectIndex = 0;
				// Selecting row 0 runs dataGrid_SelectionChanged and so defSelected.
				dataGrid.SelectedIndex = selectIndex;
				}

			if (dataGridVar.Count != 0)
				{
				int selectIndex = dataGrid.SelectedIndex;
				// listOfDefs has the same order as dataGridVar, so the grid index also works here.
				cz.valvivex.com.EBooking.TimeSegmentDef ins = this.listOfDefs[selectIndex].segDataList[0];
				this.updateForm(ins);
				this.setFormRightSideState(false, new TimeSegVElement(ins));
				}
			}

		/// <summary>
		/// A set starting on the first day of the current month or later is edited at once; an
		/// older one needs confirmation. Example: on 15 May a set from 1 May is edited at once, one
		/// from 30 April asks first.
		/// </summary>
		private void modifyBt_Click(object sender, RoutedEventArgs e)
			{
			isEditedItemFresh = this.dataGridVar[dataGrid.SelectedIndex].StartDate >= new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
			if (!this.isEditedItemFresh)
				{
				showEditDialog();
				if (!this.isEditAllowed)
					{
					return;
					}
				}
			this.isEditAllowed = true;
			this.editedRow = dataGrid.SelectedIndex;
			this.setFormRightSideState(true);
			}

		/// <summary>
		/// Copying the selected definition is offered only when a row is selected.
		/// </summary>
		private void newBt_Click(object sender, RoutedEventArgs e)
			{
			bool copyDef = false;
			if (this.dataGrid.SelectedIndex != -1)
				{
				CxButton[] btns = new CxButton[] { CxButton.Yes, CxButton.No };
				// Show the dialog and move it to the bottom of the center of this form:
				CxButton action = (CxButton)this._ShowAsMessageBox("Přejete si předplnit aktuálně vybranou definici?", "", btns);

				// Deal with the user's choice:
				if ((action != null) && (action.SysName == CxButton.Yes.SysName))
					{
					copyDef = true;
					}
				}

			this.newBt.IsEnabled = false;
			this.modifyBt.IsEnabled = false;
			this.deleteBt.IsEnabled = true;
			this.addNewDefinition(copyDef);
			}

		/// <summary>
		/// True gives the empty layout: the note is shown, the date, repetition and detail editors
		/// are hidden, and the plus becomes a large labelled button. Save stays visible while a
		/// definition is being created or edited.
		/// </summary>
		private void noWorkingHours(bool mode)
			{
			if (mode)
				{
				this.modifyBt.IsEnabled = false;
				this.deleteBt.IsEnabled = false;
				this.startDateTb.IsEnabled = false;
				this.repeatCb.IsEnabled = false;
				}

			noDefLabel.Visibility = mode ? Visibility.Visible : Visibility.Collapsed;
			segmentListLbl.Visibility = mode ? Visibility.Collapsed : Visibility.Visible;
			this.detailLine.Visibility = mode ? Visibility.Collapsed : Visibility.Visible;
			this.saveBt.Visibility = mode ? Visibility.Collapsed : Visibility.Visible;
			this.repeatCb.Visibility = mode ? Visibility.Collapsed : Visibility.Visible;
			this.startDateTb.Visibility = mode ? Visibility.Collapsed : Visibility.Visible;
			if (this.isNewDefinition || isEditAllowed)
				{
				this.saveBt.Visibility = Visibility.Visible;
				}
			formVisibile(!mode);
			this.plusBtMode(mode);
			}

		/// <summary>
		/// plusBt_MouseLeftButtonUp compares against this exact label text to decide whether to
		/// start a new definition, so the two strings must match.
		/// </summary>
		private void plusBtMode(bool hasLabel)
			{
			this.plusBt.Content = hasLabel ? "+  Vložit časový segment " : "+";
			this.plusBt.Width = hasLabel ? 215 : 22;
			this.plusBt.Height = hasLabel ? 30 : 22;
			this.plusBt.Padding = hasLabel ? new Thickness(5, 7, 0, 0) : new Thickness(0, 0, 0, 0);
			this.plusBt.Margin = hasLabel ? new Thickness(5, 90, 0, 0) : new Thickness(2, 2, 0, 0);
			this.plusBt.FontSize = hasLabel ? 13 : 17;
			}

		private void plusBt_MouseEnter(object sender, MouseEventArgs e)
			{
			plusBt.Background = plusBtMouseOverBrush;
			}

		private void plusBt_MouseLeave(object sender, MouseEventArgs e)
			{
			plusBt.Background = Brushes.Transparent;
			}

		/// <summary>
		/// Calling timeSegment_Click with null first commits any pending text box edit before the
		/// segment is added on button release.
		/// </summary>
		private void plusBt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
			{
			this.timeSegment_Click(null, null);
			plusBt.Background = plusBtHighLightBrush;
			plusBt.Foreground = plusBtFrHiBrush;
			}

		/// <summary>
		/// With no row selected a new definition starts. An existing set that started before now
		/// and before the current month needs confirmation; otherwise editing is granted without
		/// asking.
		/// </summary>
		private void plusBt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
			{
			plusBt.Foreground = Brushes.White;
			plusBt.Background = Brushes.Transparent;
			if (dataGrid.SelectedIndex == -1)
				{
				isNewDefinition = true;
				}
			if (!isNewDefinition && !isEditAllowed)
				{
				if (this.dataGridVar[dataGrid.SelectedIndex].StartDate < System.DateTime.Now)
					{
					isEditedItemFresh = this.dataGridVar[dataGrid.SelectedIndex].StartDate >= new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
					if (!this.isEditedItemFresh)
						{
						showEditDialog();
						if (!isEditAllowed)
							{
							return;
							}
						}
					}
				}

			if (!isNewDefinition && !isEditAllowed)
				{
				isEditAllowed = true;
				editedRow = dataGrid.SelectedIndex;
				setFormRightSideState(true);
				}
			bool isNewSegment = false;
			// The long label appears only when no segments are shown, so this click starts a new
			// definition through addSegment.
			if (((Label)sender).Content.ToString() == "+  Vložit časový segment ")
				{
				isNewSegment = true;
				newBt.IsEnabled = false;
				modifyBt.IsEnabled = false;
				deleteBt.IsEnabled = true;
				this.origDefList.Clear();
				}
			this.addSegment(null, isNewSegment);
			this.startDateTb.Focus();
			}

		/// <summary>
		/// Each face Id is its row index, matching the TimeSegmentFace casts elsewhere. The first
		/// three columns of a row are passed to AppoimtmentFaceItem.
		/// </summary>
		private void prepFacesCollection()
			{
			string[,] brushesDefs = calendarBrushes.GetAppBrushesDefs();
			int cnt = brushesDefs.GetLength(0) - 1; //-1: last item is a the name of the selected time range, without color

			faces = new AppoimtmentFaceItem[cnt];
			for (int i = 0; i < cnt; i++)
				{
				faces[i] = new AppoimtmentFaceItem(i, brushesDefs[i, 0], brushesDefs[i, 1], brushesDefs[i, 2], i.ToString());
				}

			this.colorSegmentCb.Presenter = new TimeSegmentFacePresenter();
			var enm = new IoEnumList();

			foreach (AppoimtmentFaceItem face in faces)
				{
				var sPresenter = new TimeSegmentFacePresenter(face); //IO Item
				enm.Add(new IoEnumItem(face, face.Text, sPresenter)); //IO Enum List
				}

			colorSegmentCb.Enum = enm; //IO Enum List
			}

		private void repeatCb_LostFocus(object sender, RoutedEventArgs e)
			{
			CxTextBox cxtb = (CxTextBox)sender;
			this.repeatCb_LostFocus(cxtb);
			}

		/// <summary>
		/// Maps the repetition label to a RepeatPeriod (unknown gives EvenPeriod) and writes it to
		/// the selected set and every working segment. The set's list is rebuilt from the working
		/// list objects, so afterwards both lists share the same objects. Needs a selected row.
		/// </summary>
		private void repeatCb_LostFocus(CxTextBox cxtb)
			{
			if (!this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			if (this.dataGrid.SelectedIndex == -1)
				{
				return;
				}

			string ctrlValue = cxtb.Value.ToString();
			cz.valvivex.com.EBooking.RepeatPeriod ret = cz.valvivex.com.EBooking.RepeatPeriod.Even;
			if ("Sudý týden" == ctrlValue)
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.Even;
				}
			if ("Lichý týden" == ctrlValue)
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.Odd;
				}
			if ("Týdně" == ctrlValue)
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.Weekly;
				}
			if ("Žádné - pouze tento den" == ctrlValue)
				{
				ret = cz.valvivex.com.EBooking.RepeatPeriod.None;
				}
			this.dataGridVar[this.dataGrid.SelectedIndex].Repetition = ret;
			this.dataGridVar[this.dataGrid.SelectedIndex].segDataList.Clear();
			this.repetition = ret;
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segEnt in segDataList)
				{
				segEnt.Repetition = ret;
				this.dataGridVar[this.dataGrid.SelectedIndex].segDataList.Add(segEnt);
				}
			}

		/// <summary>
		/// Single day moves the start date to this week's date of the chosen weekday, counting
		/// Monday 1 to Sunday 7 (DayOfWeek makes Sunday 0). Example: today Wednesday (3) and Friday
		/// chosen (5) gives today plus 2; Monday chosen gives today minus 2. Any other repetition
		/// gives the first day of the current month.
		/// </summary>
		private void repeatCb_ValueChanged(object sender, RoutedEventArgs e)
			{
			if (!this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			if (this.getRepeatPeriodFromCtrl() == cz.valvivex.com.EBooking.RepeatPeriod.None)
				{
				int selectedDayType = getDayTypeFromCtrl().GetHashCode();
				if (selectedDayType == 0)
					{
					selectedDayType = 7;
					}

				int actualDayType = DateTime.Now.DayOfWeek.GetHashCode();
				if (actualDayType == 0)
					{
					actualDayType = 7;
					}

				int difDays = (selectedDayType - actualDayType);
				startDateTb.Value = DateTime.Now.AddDays(difDays);
				}
			else
				{
				startDateTb.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
				}
			}

		/// <summary>
		/// Resets the type boxes to the Regular state with all-day locked.
		/// </summary>
		private void resetCheckBoxes()
			{
			webTypeChB.IsEnabled = true;
			freeTypeChB.IsEnabled = true;
			blockedTypeChB.IsEnabled = true;
			allDayChB.IsEnabled = false;
			allDayChB.Value = false;
			webTypeChB.Value = false;
			freeTypeChB.Value = false;
			blockedTypeChB.Value = false;
			}

		/// <summary>
		/// Moving focus through the date box and back to save lets pending input finish before
		/// saving. The dialog is skipped for all-day definitions.
		/// </summary>
		private void saveBt_Click(object sender, RoutedEventArgs e)
			{
			if (this.startDateTb.IsEnabled)
				{
				this.startDateTb.Focus();
				this.saveBt.Focus();
				}

			bool askDialog = !(bool)allDayChB.Value;
			saveBt_Click_Logic(askDialog);
			}

		/// <summary>
		/// If the dialog returns the add-segment choice, a segment is appended and nothing is
		/// saved. Otherwise every editor is locked and each working segment gets the current start
		/// date and repetition. Example: a set moved from 1 March to 1 April gets new Ids and an
		/// empty originals list, so it is stored as new records. A FaultException with
		/// ExceptionDetail is shown and the editors stay locked; other exceptions propagate.
		/// </summary>
		private void saveBt_Click_Logic(bool askToAllow)
			{
			saveBt.Focus();
			bool addNew = true;
			if (askToAllow)
				{
				addNew = showSavetDialog();
				}

			if (!addNew)
				{
				this.addSegment(null, false);
				return;
				}

			beginTimeTb.IsEnabled = false;
			endTimeTb.IsEnabled = false;
			ChbLabel.IsEnabled = false;
			labelTb.IsEnabled = false;
			colorSegmentCb.IsEnabled = false;
			noteTb.IsEnabled = false;
			webTypeChB.IsEnabled = false;
			freeTypeChB.IsEnabled = false;
			blockedTypeChB.IsEnabled = false;
			allDayChB.IsEnabled = false;
			startDateTb.IsEnabled = false;
			repeatCb.IsEnabled = false;
			appointmentDuration.IsEnabled = false;
			saveBt.IsEnabled = false;

			foreach (cz.valvivex.com.EBooking.TimeSegmentDef data in this.segDataList)
				{
				if (this.startDate != this.prevStartDate)
					{
					data.Id = Guid.NewGuid();
					}
				data.StartDate = this.startDate;
				data.Repetition = this.repetition;

				}
			bool equalDates = (this.startDate == this.prevStartDate);
			// A new definition never sends originals, even when its date is unchanged.
			if (isNewDefinition)
				{
				equalDates = false;
				}
			try
				{
				this.dataManager.SetWorkingHoursDefs(this.segDataList, equalDates ? this.origDefList : new List<cz.valvivex.com.EBooking.TimeSegmentDef>());
				} catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> Fex)
				{
				string errMsg = string.Empty;
				if (Fex.Detail != null)
					{
					errMsg = Fex.Detail.Message;
					}
				else
					{
					errMsg = "Chyba při ukládání požadavku.";
					}

				this._ShowAsMessageBox("Chyba", errMsg, new CxButton[] { CxButton.OK }, CxMessageIcons.Error);
				return;
				}

			// Only a successful save leaves edit mode and re-enables the list buttons.
			this.prevStartDate = this.startDate;
			this.origDefList.Clear();
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segData in this.segDataList)
				{
				this.origDefList.Add(new cz.valvivex.com.EBooking.TimeSegmentDef(segData));
				}
			this.modified = true;
			this.isEditAllowed = false;
			this.isEditedItemFresh = false;
			this.isNewDefinition = false;
			this.newBt.IsEnabled = true;
			this.modifyBt.IsEnabled = true;
			this.deleteBt.IsEnabled = true;
			this.isAllDayDefinition = false;
			this.newBt.Focus();
			}

		/// <summary>
		/// Writes one control's value into ActiveSeg, chosen by the control's Name. A changed begin
		/// or end time redraws the visuals; an unchanged time returns early without redrawing.
		/// </summary>
		private void saveTextBoxData(CxTextBox tb)
			{
			if (ActiveVSeg == null)
				{
				return;
				}
			if (tb.Name == "beginTimeTb")
				{
				if ((TimeSpan)beginTimeTb.Value == ActiveSeg.BeginTime)
					{
					return;
					}

				ActiveSeg.BeginTime = (TimeSpan)beginTimeTb.Value;
				ActiveVSeg.RefreshAppearance();
				setVisualSegments();
				setActiveSeg(ActiveSeg);

				return;
				}

			if (tb.Name == "endTimeTb")
				{
				if ((TimeSpan)endTimeTb.Value == ActiveSeg.EndTime)
					{
					return;
					}

				ActiveSeg.EndTime = (TimeSpan)endTimeTb.Value;
				ActiveVSeg.RefreshAppearance();
				setVisualSegments();
				setActiveSeg(ActiveSeg);

				return;
				}

			if (tb.Name == "typeSegmentCb")
				{
				ActiveSeg.Type = getTypeSegmentFromCtrl();
				return;
				}

			if (tb.Name == "labelTb")
				{
				ActiveSeg.Label = labelTb.Value == null ? "" : labelTb.Value.ToString();
				return;
				}

			if (tb.Name == "noteTb")
				{
				ActiveSeg.Note = noteTb.Value == null ? "" : noteTb.Value.ToString();
				return;
				}

			if (tb.Name == "appointmentDuration")
				{
				ActiveSeg.UnitTime = int.Parse(((CxTextBox)this.appointmentDuration).Value.ToString());
				return;
				}
			}

		/// <summary>
		/// Activates the visual whose segment is seg by reference; other visuals are not
		/// deactivated here. Returns at once when seg is already active and linked to a visual.
		/// </summary>
		private void setActiveSeg(cz.valvivex.com.EBooking.TimeSegmentDef seg)
			{
			if (ActiveSeg == seg && ActiveVSeg != null)
				{
				return;
				}
			ActiveSeg = seg;

			foreach (FrameworkElement frm in segmentContainer.Children)
				{
				if (frm is TimeSegVElement)
					{
					if (((TimeSegVElement)frm).SegmentData == seg)
						{
						ActiveVSeg = (TimeSegVElement)frm;
						ActiveVSeg.Active(true);
						}
					}
				}

			}

		/// <summary>
		/// Inverse of getDayTypeFromCtrl; returns an empty string for any value outside DayOfWeek.
		/// </summary>
		private string setDayTypeToCtrl(DayOfWeek day)
			{
			if (day == DayOfWeek.Monday)
				{
				return "Pondělí";
				}
			if (day == DayOfWeek.Tuesday)
				{
				return "Úterý";
				}
			if (day == DayOfWeek.Wednesday)
				{
				return "Středa";
				}
			if (day == DayOfWeek.Thursday)
				{
				return "Čtvrtek";
				}
			if (day == DayOfWeek.Friday)
				{
				return "Pátek";
				}
			if (day == DayOfWeek.Saturday)
				{
				return "Sobota";
				}
			if (day == DayOfWeek.Sunday)
				{
				return "Neděle";
				}
			return "";
			}

		/// <summary>
		/// Sets the type boxes to mirror seg's type, then enables or disables the editors; enabling
		/// is refused outside edit and new modes. It reads the time boxes for the all-day check, so
		/// updateForm must run first. An older existing definition keeps its types locked, and a
		/// fresh one returns before date and repetition are touched.
		/// </summary>
		private void setFormRightSideState(bool isEnabled, TimeSegVElement seg)
			{
			if (isEnabled && !this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			if (seg.SegmentData.Type == cz.valvivex.com.EBooking.TimeSegmentType.Blocked)
				{
				webTypeChB.IsEnabled = false;
				webTypeChB.Value = true;
				freeTypeChB.IsEnabled = false;
				freeTypeChB.Value = false;
				blockedTypeChB.IsEnabled = true;
				blockedTypeChB.Value = true;
				allDayChB.IsEnabled = true;
				if (((((TimeSpan)endTimeTb.Value) - (TimeSpan)beginTimeTb.Value).TotalMinutes == 1439))
					{
					allDayChB.Value = true;
					isAllDayDefinition = true;
					}
				}
			if (seg.SegmentData.Type == cz.valvivex.com.EBooking.TimeSegmentType.Free)
				{
				webTypeChB.IsEnabled = false;
				webTypeChB.Value = false;
				freeTypeChB.IsEnabled = true;
				freeTypeChB.Value = true;
				blockedTypeChB.IsEnabled = false;
				blockedTypeChB.Value = false;
				allDayChB.IsEnabled = false;
				allDayChB.Value = false;
				}
			if (seg.SegmentData.Type == cz.valvivex.com.EBooking.TimeSegmentType.Web)
				{
				webTypeChB.IsEnabled = true;
				webTypeChB.Value = true;
				freeTypeChB.IsEnabled = false;
				freeTypeChB.Value = false;
				blockedTypeChB.IsEnabled = true;
				blockedTypeChB.Value = false;
				allDayChB.IsEnabled = false;
				allDayChB.Value = false;
				}
			if (seg.SegmentData.Type == cz.valvivex.com.EBooking.TimeSegmentType.Timed)
				{
				webTypeChB.IsEnabled = true;
				webTypeChB.Value = false;
				freeTypeChB.IsEnabled = true;
				freeTypeChB.Value = false;
				blockedTypeChB.IsEnabled = true;
				blockedTypeChB.Value = false;
				allDayChB.IsEnabled = false;
				allDayChB.Value = false;
				}

			// Disabling locks every type box and the duration list.
			if (!isEnabled)
				{
				webTypeChB.IsEnabled = false;
				freeTypeChB.IsEnabled = false;
				blockedTypeChB.IsEnabled = false;
				allDayChB.IsEnabled = false;
				appointmentDuration.IsEnabled = false;
				}

			if (!((bool)allDayChB.Value))
				{
				beginTimeTb.IsEnabled = isEnabled;
				endTimeTb.IsEnabled = isEnabled;
				}
			ChbLabel.IsEnabled = isEnabled;
			labelTb.IsEnabled = isEnabled;
			colorSegmentCb.IsEnabled = isEnabled;
			noteTb.IsEnabled = isEnabled;
			saveBt.IsEnabled = isEnabled;
			if (!isNewDefinition & isEnabled && !isEditedItemFresh)
				{
				blockedTypeChB.IsEnabled = false;
				allDayChB.IsEnabled = false;
				freeTypeChB.IsEnabled = false;
				webTypeChB.IsEnabled = false;
				return;
				}
			else if (isEditedItemFresh)
				{
				return;
				}
			startDateTb.IsEnabled = isEnabled;
			if (isEnabled)
				{
				this.setRepetitionEnableState();
				}
			else
				{
				repeatCb.IsEnabled = isEnabled;
				}

			if (isAllDayDefinition)
				{
				beginTimeTb.IsEnabled = false;
				endTimeTb.IsEnabled = false;
				}
			}

		/// <summary>
		/// Enabling is refused outside edit and new modes. For an older existing definition only
		/// the text editors change; a fresh one also gets its type boxes. A new definition has its
		/// boxes reset to Regular, and its date and repetition boxes follow isEnabled.
		/// </summary>
		private void setFormRightSideState(bool isEnabled)
			{
			if (isEnabled && !this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			beginTimeTb.IsEnabled = isEnabled;
			endTimeTb.IsEnabled = isEnabled;
			ChbLabel.IsEnabled = isEnabled;
			labelTb.IsEnabled = isEnabled;
			colorSegmentCb.IsEnabled = isEnabled;
			noteTb.IsEnabled = isEnabled;
			saveBt.IsEnabled = isEnabled;
			appointmentDuration.IsEnabled = isEnabled;
			if (!isNewDefinition & isEnabled && !isEditedItemFresh)
				{
				return;
				}
			else if (!isNewDefinition & isEnabled && isEditedItemFresh)
				{
				webTypeChB.IsEnabled = isEnabled;
				freeTypeChB.IsEnabled = isEnabled;
				blockedTypeChB.IsEnabled = this.IsEnabled;
				allDayChB.IsEnabled = this.IsEnabled;
				return;
				}

			webTypeChB.IsEnabled = isEnabled;
			freeTypeChB.IsEnabled = isEnabled;
			blockedTypeChB.IsEnabled = this.IsEnabled;
			allDayChB.IsEnabled = this.IsEnabled;
			if (isNewDefinition)
				{
				this.resetCheckBoxes();
				}

			startDateTb.IsEnabled = isEnabled;
			if (isEnabled)
				{
				this.setRepetitionEnableState();
				}
			else
				{
				repeatCb.IsEnabled = isEnabled;
				}

			if (isAllDayDefinition)
				{
				beginTimeTb.IsEnabled = false;
				endTimeTb.IsEnabled = false;
				}
			}

		/// <summary>
		/// Inverse of getRepeatPeriodFromCtrl; unknown values give an empty string.
		/// </summary>
		private string setRepeatPeriodToCtrl(cz.valvivex.com.EBooking.RepeatPeriod per)
			{
			if (per == cz.valvivex.com.EBooking.RepeatPeriod.Weekly)
				{
				return "Týdně";
				}
			if (per == cz.valvivex.com.EBooking.RepeatPeriod.Odd)
				{
				return "Lichý týden";
				}
			if (per == cz.valvivex.com.EBooking.RepeatPeriod.Even)
				{
				return "Sudý týden";
				}
			if (per == cz.valvivex.com.EBooking.RepeatPeriod.None)
				{
				return "Žádné - pouze tento den";
				}
			return "";
			}

		/// <summary>
		/// Repetition may be chosen only when no working segment is Blocked, cancelled ones
		/// included, because blocked forces a single day.
		/// </summary>
		private void setRepetitionEnableState()
			{
			bool isBlockedType = true;
			foreach (cz.valvivex.com.EBooking.TimeSegmentDef segEntity in this.segDataList)
				{
				if (segEntity.Type == cz.valvivex.com.EBooking.TimeSegmentType.Blocked)
					{
					isBlockedType = false;
					break;
					}
				}
			repeatCb.IsEnabled = isBlockedType;
			}

		/// <summary>
		/// Finds the row by Id. The flags are set before SelectedIndex changes, so the
		/// SelectionChanged handler treats the row as the edited one. If no row matches, the
		/// current selection is taken as the edited row.
		/// </summary>
		private void setSelectedIndex(TimeSegDefsSet workDef, bool isNew)
			{
			for (int i = 0; i < this.dataGridVar.Count; i++)
				{
				if (this.dataGridVar[i].Id == workDef.Id)
					{
					if (isNew)
						{
						this.isNewDefinition = true;
						this.editedRow = i;
						}
					dataGrid.SelectedIndex = i;
					break;
					}
				}
			if (isNew)
				{
				this.isNewDefinition = true;
				this.editedRow = dataGrid.SelectedIndex;
				}
			}

		/// <summary>
		/// Hides a segment's plus when the previous visual ends exactly where it begins, leaving no
		/// gap. Example: 8–12 then 12–14 hides the second plus; 8–12 then 13–14 keeps it. The first
		/// visual always shows its plus.
		/// </summary>
		private void setVisualSegAddBtVisibility()
			{
			int loopCounter = 0;
			TimeSpan prevEndTime = new TimeSpan();
			foreach (FrameworkElement frm in segmentContainer.Children)
				{
				if (frm.GetType() != typeof(TimeSegVElement))
					{
					continue;
					}
				if (loopCounter == 0)
					{
					prevEndTime = ((TimeSegVElement)frm).SegmentData.EndTime;
					((TimeSegVElement)frm).AddButtonDisplay(true);
					}
				else
					{
					TimeSpan curBeginTime = ((TimeSegVElement)frm).SegmentData.BeginTime;
					if (prevEndTime.CompareTo(curBeginTime) == 0) //odstraneni + pro tsv, ktere je bezprostredne pred aktualnim
						{
						((TimeSegVElement)frm).AddButtonDisplay(false);
						}
					else
						{
						((TimeSegVElement)frm).AddButtonDisplay(true);
						}
					prevEndTime = ((TimeSegVElement)frm).SegmentData.EndTime;
					}
				loopCounter++;
				}
			}

		/// <summary>
		/// Rebuilds the visuals from scratch and drops ActiveVSeg and focusedTB so they cannot
		/// point at removed elements; a list that is empty or fully cancelled gives the empty
		/// layout. A second segment with an Id already drawn is skipped. While ActiveSeg is null
		/// every visual is marked active. The plus label goes last unless the day is all-day.
		/// </summary>
		private void setVisualSegments()
			{
			segmentContainer.Children.Clear();
			this.ActiveVSeg = null;
			this.focusedTB = null;
			if ((segDataList.Count == 0) || (segDataList.Count == getCanceledCount(segDataList)))
				{
				noWorkingHours(true);
				}
			else
				{
				if (noDefLabel.Visibility == Visibility.Visible)
					{
					noWorkingHours(false);
					}
				for (int i = 0; i < segDataList.Count; i++)
					{
					cz.valvivex.com.EBooking.TimeSegmentDef seg = segDataList[i];
					if (seg.Canceled)
						{
						continue;
						}
					TimeSegVElement segVEl = new TimeSegVElement(seg);
					// The plus is hidden when a segment begins at or before the previous list
					// entry ends, or when the first entry begins at or before 0:05; CompareTo
					// below 1 means at or before.
					if (i > 0)
						{
						TimeSpan endTimeOfPrevSeg = this.getPrevSegEndTime(seg);
						TimeSpan beginTimeOfSeg = seg.BeginTime;
						if (beginTimeOfSeg.CompareTo(endTimeOfPrevSeg) < 1)
							{
							segVEl.AddButtonDisplay(false);
							}
						}
					else if (seg.BeginTime.CompareTo(new TimeSpan(00, 05, 00)) < 1)
						{
						segVEl.AddButtonDisplay(false);
						}

					bool isEquale = false;
					foreach (var fElement in segmentContainer.Children)
						{
						//check Type
						if (fElement.GetType().Equals(segVEl.GetType()))
							{
							if (segVEl.SegmentData.Id.Equals(((TimeSegVElement)fElement).SegmentData.Id))
								{
								isEquale = true;
								}
							}
						}

					if (!isEquale)
						{
						segmentContainer.Children.Add(segVEl);
						segVEl.TimeSegmentActivated += new EventHandler(this.timeSegment_Activated);
						segVEl.TimeSegmentPlusClicked += new EventHandler(this.timeSegment_PlusClicked);
						segVEl.TimeSegmentCancelClicked += new EventHandler(this.timeSegment_CancelClicked);
						segVEl.TimeSegmentClick += new EventHandler(this.timeSegment_Click);
						if (ActiveSeg == null || ActiveSeg == seg)
							{
							segVEl.Active(true);
							}
						}
					}
				}
			if (!segmentContainer.Children.Contains(plusBt) && !isAllDayDefinition)
				{
				segmentContainer.Children.Add(plusBt);
				}
			}

		/// <summary>
		/// Yes turns on edit mode for the selected row; No leaves isEditAllowed as it was, which
		/// callers check afterwards.
		/// </summary>
		private void showEditDialog()
			{
			CxButton[] btns = new CxButton[] { CxButton.Yes, CxButton.No };
			string body = "Pozor, pokoušíte se editovat starší definici pracovní doby,\ndoporučujeme založit novou.\n\n" +
			"(Při úpravě není možné měnit datum, opakování, ani typ segmentu.)";
			// Show the dialog and move it to the bottom of the center of this form:
			CxButton action = (CxButton)this._ShowAsMessageBox("Přejete si upravit vybranou definici?", body, btns);

			// Deal with the user's choice:
			if ((action != null) && (action.SysName == CxButton.Yes.SysName))
				{
				this.isEditAllowed = true;
				this.editedRow = this.dataGrid.SelectedIndex;
				this.setFormRightSideState(true);
				}
			}

		/// <summary>
		/// True only for the Save button; the add-segment choice or a dialog closed without a
		/// choice gives false.
		/// </summary>
		private bool showSavetDialog()
			{
			CxButton save = new CxButton();
			save.Name = "save";
			save.Content = "_Uložit";

			CxButton addNew = new CxButton();
			addNew.Name = "addNew";
			addNew.Content = "+ _přidat segment";
			addNew.Width = 150;

			CxButton[] btns = new CxButton[] { addNew, save };

			Label messageLabel = new Label();
			messageLabel.Content = "Přejete si ukončit definici pro tento den, nebo pokračovat " +
			"\npřidáním dalšího časového segmentu" +
			"?\n";
			messageLabel.FontSize = 14;

			// Show the dialog and move it to the bottom of the center of this form:
			CxButton action = (CxButton)this._ShowAsMessageBox("Opravdu chcete tuto definici uložit?", messageLabel, btns);

			// Deal with the user's choice:
			if (action != null && action.Name == save.Name)
				{
				return true;
				}
			return false;
			}

		/// <summary>
		/// Writes the date into the field and the selected set, so a row must be selected. A date
		/// different from prevStartDate makes the save create new records.
		/// </summary>
		private void startDateTb_IoFinished(object sender, RoutedEventArgs e)
			{
			this.startDate = (DateTime)((CxTextBox)sender).Value;
			this.dataGridVar[dataGrid.SelectedIndex].StartDate = this.startDate;
			dataGrid.UpdateLayout();
			}

		private void textBox_GotFocus(object sender, RoutedEventArgs e)
			{
			focusedTB = (CxTextBox)sender;
			}

		/// <summary>
		/// Wired to IoFinished for most boxes and to LostFocus for the note box.
		/// </summary>
		private void textBox_LostFocus(object sender, RoutedEventArgs e)
			{
			CxTextBox tb = (CxTextBox)sender;
			saveTextBoxData(tb);
			}

		/// <summary>
		/// Other visuals are deactivated only when the list holds more than one segment. updateForm
		/// runs before setFormRightSideState because the latter reads the time boxes.
		/// </summary>
		private void timeSegment_Activated(object sender, EventArgs e)
			{
			setActiveSeg(((TimeSegVElement)sender).SegmentData);
			if (segDataList.Count > 1)
				{
				foreach (FrameworkElement frm in segmentContainer.Children)
					{
					if (frm != sender && frm is TimeSegVElement)
						{
						((TimeSegVElement)frm).Active(false);
						}
					}
				}
			this.updateForm(this.ActiveSeg);
			this.setFormRightSideState(isNewDefinition || isEditAllowed, ((TimeSegVElement)sender));
			}

		/// <summary>
		/// Removing a segment from an existing set that started before now, outside edit mode,
		/// needs confirmation first.
		/// </summary>
		private void timeSegment_CancelClicked(object sender, EventArgs e)
			{
			if (!isNewDefinition)
				{
				if (!isEditAllowed)
					{
					if (this.dataGridVar[dataGrid.SelectedIndex].StartDate < System.DateTime.Now)
						{
						this.showEditDialog();
						if (!this.isEditAllowed)
							{
							return;
							}
						}
					}
				}
			delSegment((TimeSegVElement)sender);
			}

		/// <summary>
		/// Commits the box that last had focus: it is cleared before validating and saving so a
		/// repeated call cannot save it twice.
		/// </summary>
		private void timeSegment_Click(object sender, EventArgs e)
			{
			this.timeSegment_DoubleClick(sender);
			if (this.focusedTB == null)
				{
				return;
				}
			var tb = this.focusedTB;
			this.focusedTB = null;
			tb.Validate();
			this.saveTextBoxData(tb);
			}

		/// <summary>
		/// A null sender comes from the plus label and only resets segmentGuid.
		/// </summary>
		private void timeSegment_DoubleClick(object sender)
			{
			if (sender == null)
				{
				segmentGuid = Guid.Empty;
				return;
				}

			this.setFormRightSideState(true, ((TimeSegVElement)sender));
			}

		/// <summary>
		/// Uses the same permission path as the plus label, then inserts a segment just before the
		/// clicked one.
		/// </summary>
		private void timeSegment_PlusClicked(object sender, EventArgs e)
			{
			if (dataGrid.SelectedIndex == -1)
				{
				isNewDefinition = true;
				}

			if (!isNewDefinition && !isEditAllowed)
				{
				if (this.dataGridVar[dataGrid.SelectedIndex].StartDate < System.DateTime.Now)
					{
					showEditDialog();
					if (!this.isEditAllowed)
						{
						return;
						}
					}
				}
			if (!isNewDefinition && !isEditAllowed)
				{
				isEditAllowed = true;
				editedRow = dataGrid.SelectedIndex;
				setFormRightSideState(true);
				}
			this.addSegment((TimeSegVElement)sender, false);
			}

		/// <summary>
		/// A Color of -1 shows face 0, and a UnitTime of 0 becomes 15, written back into the
		/// segment. Focus moves to the begin time box.
		/// </summary>
		private void updateForm(cz.valvivex.com.EBooking.TimeSegmentDef data)
			{
			beginTimeTb.Value = data.BeginTime;
			endTimeTb.Value = data.EndTime;
			labelTb.Value = data.Label;
			noteTb.Value = data.Note;
			beginTimeTb.Focus();

			int faceIndex = (int)data.Color;
			if (faceIndex == -1)
				{
				faceIndex = 0;
				}
			this.colorSegmentCb.Value = faces[faceIndex];
			if (data.UnitTime == 0)
				{
				data.UnitTime = 15;
				}
			appointmentDuration.Value = data.UnitTime.ToString();
			}

		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
			{
			}

		/// <summary>
		/// Checking makes the segment OnlineReservation unless blocked is checked too, since
		/// blocked checks this box and must keep its own type.
		/// </summary>
		private void webTypeChB_ValueChanged(object sender, RoutedEventArgs e)
			{
			if (!this.isEditAllowed && !this.isNewDefinition)
				{
				return;
				}

			if ((bool)webTypeChB.Value)
				{
				if ((blockedTypeChB.Value == null) || (!((bool)blockedTypeChB.Value)))
					{
					ActiveSeg.Type = cz.valvivex.com.EBooking.TimeSegmentType.Web;
					}
				freeTypeChB.IsEnabled = false;
				freeTypeChB.Value = false;
				}
			else
				{
				freeTypeChB.IsEnabled = true;
				}
			}
		}
	}
