/*
 * Lets users view and rename two fixed sets of thirty categories: appointment categories with ids
 * 0 to 29 and event categories with ids 100 to 129, both shown in the same thirty slots. The list
 * is read from the data manager once into origCategs and a working copy in categories. The radio
 * buttons switch which set the slots show: takeData writes the slot texts back into categories for
 * the set being left, and setData fills the slots from the new set. On save, labels that differ
 * from the originals are sent to the server, but only if no two categories in either set share a
 * label. Users without the admin role get read-only slots and no save button.
 */
using CxControls;
using EbookingContract;
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EBooking.Forms
{
    /// <summary>
    /// Interaction logic for CategoryTypesForm.xaml
    /// </summary>
    public partial class CategoryTypesForm : UserControl
    {
        /// <summary>
        /// Trace switch named after the lower-cased class name; its default value "1" turns
        /// constructor tracing on unless configuration overrides it.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(CategoryTypesForm).Name.ToLowerInvariant(),
                                                                              "Protokoluje rozhranni " + typeof(CategoryTypesForm).ToString(), "1");
        private CalendarBrushes calendarBrushes;
        /// <summary>
        /// Working copies edited through the slots. They are separate objects from origCategs, so
        /// save can compare each edited label with its original by Id.
        /// </summary>
        private List<Category> categories;
        /// <summary>
        /// Snapshot as read from the data manager; save uses it to find changed labels and sends
        /// the matching originals with them.
        /// </summary>
        private List<Category> origCategs = new List<Category>();
        private ICategoryTypesDataManager dataManager;
        /// <summary>
        /// Set to the same object as dataManager in the constructor, so the data manager also
        /// answers the permission check in UserControl_Loaded.
        /// </summary>
        private IClientPermissionManager permissionManger;
        /// <summary>
        /// Foreground of the selected radio button; unselectCHBBrush is used for the other one.
        /// </summary>
        private Brush selectCHBBrush = Brushes.White;
        private Brush unselectCHBBrush = new SolidColorBrush(Color.FromRgb(29, 44, 65));
        /// <summary>
        /// The data manager must also implement IClientPermissionManager, because the constructor
        /// assigns it to permissionManger.
        /// </summary>
        public CategoryTypesForm(ICategoryTypesDataManager dataManager, CalendarBrushes calendarBrushes)
        {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+CategoryTypesForm|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"),
                                                                           dataManager, calendarBrushes));
            InitializeComponent();
            this.calendarBrushes = calendarBrushes;
            this.dataManager = dataManager;
            this.permissionManger = dataManager;
            // Checking this button raises rb_Checked, which performs the first load: categories is
            // still null, so takeData does nothing and setData reads the list from the server.
            appointmentRb.IsChecked = true;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-CategoryTypesForm|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }
        /// <summary>
        /// Shared by the X button and the close button. It never calls takeData or save, so any
        /// typed edits are dropped.
        /// </summary>
        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd();
            }
        }
        /// <summary>
        /// Runs only for the button that has just been checked, so appointmentRb.IsChecked already
        /// shows the new selection.
        /// </summary>
        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            if (appointmentRb.IsChecked.GetValueOrDefault())
            {
                appointmentRb.Foreground = selectCHBBrush;
                eventRb.Foreground = unselectCHBBrush;
            }
            else
            {
                eventRb.Foreground = selectCHBBrush;
                appointmentRb.Foreground = unselectCHBBrush;
            }
            // The negation picks the set that was on screen before the switch. Switching to events
            // calls takeData(true), which stores the slot texts into appointment ids 0 to 29
            // before setData overwrites the slots.
            takeData(!(bool)appointmentRb.IsChecked);
            setData();
        }
        /// <summary>
        /// Collects edits, checks that every label is unique across both sets, sends the changed
        /// categories and closes. Any failure keeps the form open.
        /// </summary>
        private void save()
        {
            // Moves focus off any text box still being edited before the slot values are read.
            saveBt.Focus();
            // Only the set currently shown needs reading here, because the other set was stored by
            // takeData when the user last switched.
            takeData((bool)appointmentRb.IsChecked);
            // Parallel lists: the item at index i of origToChange is the original of the item at
            // index i of toChange.
            List<Category> toChange = new List<Category>();
            List<Category> origToChange = new List<Category>();
            // Matching is by Id. A working category with no original of the same Id is never sent.
            foreach (Category c in categories)
            {
                foreach (Category o in origCategs)
                {
                    if (c.Id == o.Id)
                    {
                        if (c.Label != o.Label)
                        {
                            toChange.Add(c);
                            origToChange.Add(o);
                        }
                        break;
                    }
                }
            }
            // The objects in toChange are the same objects held in categories, so these default
            // names also change the working list.
            foreach (Category c in toChange)
            {
                if (String.IsNullOrEmpty(c.Label))
                {
                    // A cleared appointment label becomes "Vyšetření " plus its Id, for example Id
                    // 7 gives "Vyšetření 7". A cleared event label uses Id minus 100, so Id 105
                    // gives "Událost 5".
                    if (c.Id < 100)
                    {
                        c.Label = "Vyšetření " + c.Id.ToString();
                    }
                    if (c.Id > 99)
                    {
                        c.Label = "Událost " + (c.Id - 100).ToString();
                    }
                }
            }
            // A new list that holds the same category objects as categories.
            List<Category> up = new List<Category>();
            foreach (Category c in categories)
            {
                up.Add(c);
            }
            foreach (Category c in toChange)
            {
                foreach (Category u in up)
                {
                    if (u.Id == c.Id)
                    {
                        u.Label = c.Label;
                        break;
                    }
                }
            }
            // Quadratic uniqueness test over both sets together. Each category matches itself
            // once, so a count above one means another category has the same label, even one from
            // the other set. Empty labels that were not changed are compared as they are, so two
            // of them count as equal.
            bool check = true;
            foreach (Category c in up)
            {
                // Restarted for every category, so the count only covers matches against c.
                int countIfThatCategoryIsInListOnlyOneTime = 0;
                foreach (Category y in up)
                {
                    if (c.Label == y.Label)
                    {
                        countIfThatCategoryIsInListOnlyOneTime++;
                    }
                    if (countIfThatCategoryIsInListOnlyOneTime > 1)
                    {
                        check = false;
                    }
                }
            }
            // A default name set above can also clash with an existing label and fail this test.
            if (!check)
            {
                CxButton[] xbuttons = new CxButton[] { CxButton.OK };
                String msgText = "Každá kategorie musí mít jedinečné jméno. \nPokud problém přetrvává,zkontrolujte názvy kategorií pro události(přepínač se nachází v pravé horní části okna)";
                CxButton ret_xbutton = (CxButton)this._ShowAsMessageBox(msgText, string.Empty, xbuttons, CxMessageIcons.Error, ParkingMode.NOLIMIT);
                // Returns before anything is sent, leaving the form open so the user can correct
                // the names.
                return;
            }
            // Only a WCF fault carrying ExceptionDetail is caught here. Any other exception from
            // SetCategories leaves this method.
            try
            {
                // With no changed labels nothing is sent, but the form still closes below.
                if (toChange.Count > 0)
                {
                    dataManager.SetCategories(toChange, origToChange);
                }
            }
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> ex)
            {
                string msgEx = String.Empty;
                // Uses the server's message when the fault has detail, and otherwise a fixed text.
                if (ex.Detail != null)
                {
                    msgEx = ex.Detail.Message;
                }
                else
                {
                    msgEx = "Došlo k neočekávané chybě."; // do not translate
                }
                this._ShowAsMessageBox("Chyba", msgEx, new CxButton[] { CxButton.OK }, CxMessageIcons.Error, ParkingMode.NOLIMIT);
                // A rejected save keeps the form open with the user's edits still in place.
                return;
            }
            // Reached only when the uniqueness test passed and the server call did not fault.
            if (this._IsMyWndReady())
            {
                this._QuitMyWnd();
            }
        }
        private void saveBt_Click(object sender, RoutedEventArgs e)
        {
            save();
        }
        /// <summary>
        /// Slot n always gets appointment colour n and appointment frame colour n, whichever set is
        /// shown, so event slots reuse the appointment colours.
        /// </summary>
        private void setColors()
        {
            color0.Background = calendarBrushes.AppointmentColor_0;
            color1.Background = calendarBrushes.AppointmentColor_1;
            color2.Background = calendarBrushes.AppointmentColor_2;
            color3.Background = calendarBrushes.AppointmentColor_3;
            color4.Background = calendarBrushes.AppointmentColor_4;
            color5.Background = calendarBrushes.AppointmentColor_5;
            color6.Background = calendarBrushes.AppointmentColor_6;
            color7.Background = calendarBrushes.AppointmentColor_7;
            color8.Background = calendarBrushes.AppointmentColor_8;
            color9.Background = calendarBrushes.AppointmentColor_9;
            color10.Background = calendarBrushes.AppointmentColor_10;
            color11.Background = calendarBrushes.AppointmentColor_11;
            color12.Background = calendarBrushes.AppointmentColor_12;
            color13.Background = calendarBrushes.AppointmentColor_13;
            color14.Background = calendarBrushes.AppointmentColor_14;
            color15.Background = calendarBrushes.AppointmentColor_15;
            color16.Background = calendarBrushes.AppointmentColor_16;
            color17.Background = calendarBrushes.AppointmentColor_17;
            color18.Background = calendarBrushes.AppointmentColor_18;
            color19.Background = calendarBrushes.AppointmentColor_19;
            color20.Background = calendarBrushes.AppointmentColor_20;
            color21.Background = calendarBrushes.AppointmentColor_21;
            color22.Background = calendarBrushes.AppointmentColor_22;
            color23.Background = calendarBrushes.AppointmentColor_23;
            color24.Background = calendarBrushes.AppointmentColor_24;
            color25.Background = calendarBrushes.AppointmentColor_25;
            color26.Background = calendarBrushes.AppointmentColor_26;
            color27.Background = calendarBrushes.AppointmentColor_27;
            color28.Background = calendarBrushes.AppointmentColor_28;
            color29.Background = calendarBrushes.AppointmentColor_29;
            // The frame brushes are set separately from the fill, so each box gets its own border
            // colour.
            color0.BorderBrush = calendarBrushes.AppointmentFrameColor_0;
            color1.BorderBrush = calendarBrushes.AppointmentFrameColor_1;
            color2.BorderBrush = calendarBrushes.AppointmentFrameColor_2;
            color3.BorderBrush = calendarBrushes.AppointmentFrameColor_3;
            color4.BorderBrush = calendarBrushes.AppointmentFrameColor_4;
            color5.BorderBrush = calendarBrushes.AppointmentFrameColor_5;
            color6.BorderBrush = calendarBrushes.AppointmentFrameColor_6;
            color7.BorderBrush = calendarBrushes.AppointmentFrameColor_7;
            color8.BorderBrush = calendarBrushes.AppointmentFrameColor_8;
            color9.BorderBrush = calendarBrushes.AppointmentFrameColor_9;
            color10.BorderBrush = calendarBrushes.AppointmentFrameColor_10;
            color11.BorderBrush = calendarBrushes.AppointmentFrameColor_11;
            color12.BorderBrush = calendarBrushes.AppointmentFrameColor_12;
            color13.BorderBrush = calendarBrushes.AppointmentFrameColor_13;
            color14.BorderBrush = calendarBrushes.AppointmentFrameColor_14;
            color15.BorderBrush = calendarBrushes.AppointmentFrameColor_15;
            color16.BorderBrush = calendarBrushes.AppointmentFrameColor_16;
            color17.BorderBrush = calendarBrushes.AppointmentFrameColor_17;
            color18.BorderBrush = calendarBrushes.AppointmentFrameColor_18;
            color19.BorderBrush = calendarBrushes.AppointmentFrameColor_19;
            color20.BorderBrush = calendarBrushes.AppointmentFrameColor_20;
            color21.BorderBrush = calendarBrushes.AppointmentFrameColor_21;
            color22.BorderBrush = calendarBrushes.AppointmentFrameColor_22;
            color23.BorderBrush = calendarBrushes.AppointmentFrameColor_23;
            color24.BorderBrush = calendarBrushes.AppointmentFrameColor_24;
            color25.BorderBrush = calendarBrushes.AppointmentFrameColor_25;
            color26.BorderBrush = calendarBrushes.AppointmentFrameColor_26;
            color27.BorderBrush = calendarBrushes.AppointmentFrameColor_27;
            color28.BorderBrush = calendarBrushes.AppointmentFrameColor_28;
            color29.BorderBrush = calendarBrushes.AppointmentFrameColor_29;
        }
        /// <summary>
        /// Shows the labels of the selected set in the thirty slots, loading the list from the
        /// server first if it has not been loaded yet.
        /// </summary>
        private void setData()
        {
            // On the first call categories is null. When categories exists but is empty, only
            // origCategs and the colours are read again.
            if (categories == null || categories.Count == 0)
            {
                origCategs = dataManager.GetCategories();                       // přečtou se číselníky
                setColors();
                if (categories == null)
                {
                    // The working list is built only once, so later reloads of origCategs do not
                    // discard edits held in categories.
                    categories = new List<Category>();
                    foreach (Category c in origCategs)
                    {
                        categories.Add(new Category(c));
                    }
                }
            }
            // All slots are cleared first, so a slot with no category, or with an empty label,
            // shows nothing and does not keep text from the other set.
            name0.Value = string.Empty;
            name1.Value = string.Empty;
            name2.Value = string.Empty;
            name3.Value = string.Empty;
            name4.Value = string.Empty;
            name5.Value = string.Empty;
            name6.Value = string.Empty;
            name7.Value = string.Empty;
            name8.Value = string.Empty;
            name9.Value = string.Empty;
            name10.Value = string.Empty;
            name11.Value = string.Empty;
            name12.Value = string.Empty;
            name13.Value = string.Empty;
            name14.Value = string.Empty;
            name15.Value = string.Empty;
            name16.Value = string.Empty;
            name17.Value = string.Empty;
            name18.Value = string.Empty;
            name19.Value = string.Empty;
            name20.Value = string.Empty;
            name21.Value = string.Empty;
            name22.Value = string.Empty;
            name23.Value = string.Empty;
            name24.Value = string.Empty;
            name25.Value = string.Empty;
            name26.Value = string.Empty;
            name27.Value = string.Empty;
            name28.Value = string.Empty;
            name29.Value = string.Empty;
            // Categories with empty labels are skipped, so their slot stays empty.
            foreach (Category c in categories)
            {
                if (!String.IsNullOrEmpty(c.Label))
                {
                    // first is true when the appointment set is shown. Ids above 99 are then
                    // skipped, and when the event set is shown, ids below 99 are skipped.
                    bool first = (bool)appointmentRb.IsChecked;
                    int id = c.Id;
                    if (first && id > 99) continue;
                    if (!first && id < 99) continue;
                    // Event ids map to slots by subtracting 100, so Id 117 goes to slot 17. Ids
                    // that land outside 0 to 29, including 99, match no case and are never shown.
                    if (id > 99)
                    {
                        id = id - 100;
                    }
                    switch (id)
                    {
                        case 0:
                            name0.Value = c.Label;
                            break;
                        case 1:
                            name1.Value = c.Label;
                            break;
                        case 2:
                            name2.Value = c.Label;
                            break;
                        case 3:
                            name3.Value = c.Label;
                            break;
                        case 4:
                            name4.Value = c.Label;
                            break;
                        case 5:
                            name5.Value = c.Label;
                            break;
                        case 6:
                            name6.Value = c.Label;
                            break;
                        case 7:
                            name7.Value = c.Label;
                            break;
                        case 8:
                            name8.Value = c.Label;
                            break;
                        case 9:
                            name9.Value = c.Label;
                            break;
                        case 10:
                            name10.Value = c.Label;
                            break;
                        case 11:
                            name11.Value = c.Label;
                            break;
                        case 12:
                            name12.Value = c.Label;
                            break;
                        case 13:
                            name13.Value = c.Label;
                            break;
                        case 14:
                            name14.Value = c.Label;
                            break;
                        case 15:
                            name15.Value = c.Label;
                            break;
                        case 16:
                            name16.Value = c.Label;
                            break;
                        case 17:
                            name17.Value = c.Label;
                            break;
                        case 18:
                            name18.Value = c.Label;
                            break;
                        case 19:
                            name19.Value = c.Label;
                            break;
                        case 20:
                            name20.Value = c.Label;
                            break;
                        case 21:
                            name21.Value = c.Label;
                            break;
                        case 22:
                            name22.Value = c.Label;
                            break;
                        case 23:
                            name23.Value = c.Label;
                            break;
                        case 24:
                            name24.Value = c.Label;
                            break;
                        case 25:
                            name25.Value = c.Label;
                            break;
                        case 26:
                            name26.Value = c.Label;
                            break;
                        case 27:
                            name27.Value = c.Label;
                            break;
                        case 28:
                            name28.Value = c.Label;
                            break;
                        case 29:
                            name29.Value = c.Label;
                            break;
                    }
                }
            }
            // Places focus in the first slot after every refill.
            name0.Focus();
        }
        /// <summary>
        /// Copies the thirty slot texts into categories. firstSet true means appointment ids 0 to
        /// 29, and false means event ids 100 to 129.
        /// </summary>
        private void takeData(bool firstSet)
        {
            // During the first load categories is still null, so the empty slots are not read.
            if (categories == null)
            {
                return;
            }
            // Every slot is read, including empty ones, so clearing a slot sets that category's
            // label to an empty string.
            for (int id = 0; id < 30; id++)
            {
                string holder = string.Empty;
                switch (id)
                {
                    case 0:
                        // Relies on Value being non-null; setData fills every slot with
                        // string.Empty before any label is written.
                        holder = name0.Value.ToString();
                        break;
                    case 1:
                        holder = name1.Value.ToString();
                        break;
                    case 2:
                        holder = name2.Value.ToString();
                        break;
                    case 3:
                        holder = name3.Value.ToString();
                        break;
                    case 4:
                        holder = name4.Value.ToString();
                        break;
                    case 5:
                        holder = name5.Value.ToString();
                        break;
                    case 6:
                        holder = name6.Value.ToString();
                        break;
                    case 7:
                        holder = name7.Value.ToString();
                        break;
                    case 8:
                        holder = name8.Value.ToString();
                        break;
                    case 9:
                        holder = name9.Value.ToString();
                        break;
                    case 10:
                        holder = name10.Value.ToString();
                        break;
                    case 11:
                        holder = name11.Value.ToString();
                        break;
                    case 12:
                        holder = name12.Value.ToString();
                        break;
                    case 13:
                        holder = name13.Value.ToString();
                        break;
                    case 14:
                        holder = name14.Value.ToString();
                        break;
                    case 15:
                        holder = name15.Value.ToString();
                        break;
                    case 16:
                        holder = name16.Value.ToString();
                        break;
                    case 17:
                        holder = name17.Value.ToString();
                        break;
                    case 18:
                        holder = name18.Value.ToString();
                        break;
                    case 19:
                        holder = name19.Value.ToString();
                        break;
                    case 20:
                        holder = name20.Value.ToString();
                        break;
                    case 21:
                        holder = name21.Value.ToString();
                        break;
                    case 22:
                        holder = name22.Value.ToString();
                        break;
                    case 23:
                        holder = name23.Value.ToString();
                        break;
                    case 24:
                        holder = name24.Value.ToString();
                        break;
                    case 25:
                        holder = name25.Value.ToString();
                        break;
                    case 26:
                        holder = name26.Value.ToString();
                        break;
                    case 27:
                        holder = name27.Value.ToString();
                        break;
                    case 28:
                        holder = name28.Value.ToString();
                        break;
                    case 29:
                        holder = name29.Value.ToString();
                        break;
                }
                // Slot 4 in the event set, for example, becomes Id 104.
                int categId = id;
                if (!firstSet)
                {
                    categId = categId + 100;
                }
                // If no category has this Id, the slot text is discarded.
                foreach (Category c in categories)
                {
                    if (c.Id == categId)
                    {
                        c.Label = holder;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Locks the form for users without the admin role. It runs on Loaded, after the
        /// constructor has already loaded and shown the data.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the AdminType role is checked, with null arguments and an empty Guid. The
            // Successful flag of the result decides the outcome.
            if (!permissionManger.IsLoggedUserInRole(PermissionRole.ActivityAndCategoriesContributor, null, null, Guid.Empty).Successful)
            {
                name0.IsEnabled = false;
                name1.IsEnabled = false;
                name2.IsEnabled = false;
                name3.IsEnabled = false;
                name4.IsEnabled = false;
                name5.IsEnabled = false;
                name6.IsEnabled = false;
                name7.IsEnabled = false;
                name8.IsEnabled = false;
                name9.IsEnabled = false;
                name10.IsEnabled = false;
                name11.IsEnabled = false;
                name12.IsEnabled = false;
                name13.IsEnabled = false;
                name14.IsEnabled = false;
                name15.IsEnabled = false;
                name16.IsEnabled = false;
                name17.IsEnabled = false;
                name18.IsEnabled = false;
                name19.IsEnabled = false;
                name20.IsEnabled = false;
                name21.IsEnabled = false;
                name22.IsEnabled = false;
                name23.IsEnabled = false;
                name24.IsEnabled = false;
                name25.IsEnabled = false;
                name26.IsEnabled = false;
                name27.IsEnabled = false;
                name28.IsEnabled = false;
                name29.IsEnabled = false;
                // With the save button collapsed, the only ways out are the two close buttons,
                // which never write anything.
                saveBt.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Handles no keys, so key presses pass through unchanged.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
