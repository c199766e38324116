/*
 * Shows one row per user restriction, each with a checkbox and a '...' button whose Tag holds a
 * UserPermissions property name. Clicking the button turns that name into a selector over
 * UserPermissions and asks the PermissionsUserModel in DataContext for an overview of all users
 * using it. The result is shown in a PermissionUsersOverviewUc popup titled with the restriction's
 * caption. Both switch methods must list the same names as the XAML Tags; a Tag missing from them
 * makes its button do nothing.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for PermissionsUserControl.xaml
    /// </summary>
    public partial class PermissionsUserControl : UserControl
    {
        public PermissionsUserControl()
        {
            InitializeComponent();
        }

        private void PermissionOverviewBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each guard quits silently, so no popup appears for a sender without a string Tag, a
            // DataContext that is not a PermissionsUserModel, or an unknown property name.
            if (!(sender is FrameworkElement fe))
                return;

            string propertyName = fe.Tag as string;
            if (string.IsNullOrEmpty(propertyName))
                return;

            if (!(DataContext is PermissionsUserModel model))
                return;

            Func<UserPermissions, bool> selector = GetSelectorForProperty(propertyName);
            if (selector == null)
                return;

            // The items become the popup's DataContext, which its ItemsControl lists directly.
            var items = model.GetAllUsersPermissionOverview(selector);
            var uc = new PermissionUsersOverviewUc();
            uc.DataContext = items;

            // Set dynamic title
            uc.Title = GetRestrictionLabel(propertyName);

            // The popup opens to the right of the clicked button and, with StaysOpen false, closes
            // when the user clicks elsewhere. A new popup is created on every click.
            var popup = new Popup();
            popup.Child = uc;
            popup.PlacementTarget = fe;
            popup.Placement = PlacementMode.Right;
            popup.StaysOpen = false;
            popup.AllowsTransparency = true;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Maps a property name to a getter for that flag; for example, 'ForbidToOrder' yields p
        /// =&gt; p.ForbidToOrder. Using nameof keeps the cases in step with renames of the
        /// properties. Any other name returns null, which the click handler treats as no action.
        /// </summary>
        private static Func<UserPermissions, bool> GetSelectorForProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(UserPermissions.ReadOnlyMode):
                    return p => p.ReadOnlyMode;
                case nameof(UserPermissions.ForbidToOrder):
                    return p => p.ForbidToOrder;
                case nameof(UserPermissions.ForbidMultipleAppointmentsTimeSlot):
                    return p => p.ForbidMultipleAppointmentsTimeSlot;
                case nameof(UserPermissions.ForbidOrderOutOfWorkingHoursMyCalendar):
                    return p => p.ForbidOrderOutOfWorkingHoursMyCalendar;
                case nameof(UserPermissions.ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar):
                    return p => p.ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar;
                case nameof(UserPermissions.ForbidDefineCalendars):
                    return p => p.ForbidDefineCalendars;
                case nameof(UserPermissions.ForbidDefineWorkingHours):
                    return p => p.ForbidDefineWorkingHours;
                case nameof(UserPermissions.ForbidDefineActivityCategories):
                    return p => p.ForbidDefineActivityCategories;
                case nameof(UserPermissions.ForbidCreateHistoricalAppointment):
                    return p => p.ForbidCreateHistoricalAppointment;
                case nameof(UserPermissions.ForbidClickDocWebCalOpen):
                    return p => p.ForbidClickDocWebCalOpen;
                case nameof(UserPermissions.ForbidClickDocAppApproval):
                    return p => p.ForbidClickDocAppApproval;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives the caption for a property name, matching the checkbox text in XAML. An unknown
        /// name is returned unchanged, though the click handler already stops for names the
        /// selector map lacks.
        /// </summary>
        private static string GetRestrictionLabel(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(UserPermissions.ReadOnlyMode):
                    return "Režim prohlížení";
                case nameof(UserPermissions.ForbidToOrder):
                    return "Zakázat zakládání a rušení objednávek";
                case nameof(UserPermissions.ForbidMultipleAppointmentsTimeSlot):
                    return "Zakázat objednávky na dobu již obsazenou";
                case nameof(UserPermissions.ForbidOrderOutOfWorkingHoursMyCalendar):
                    return "Zakázat objednávky mimo prac. dobu – vlastní kalendář";
                case nameof(UserPermissions.ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar):
                    return "Zakázat objednávky mimo prac. dobu – cizí kalendář";
                case nameof(UserPermissions.ForbidDefineCalendars):
                    return "Zakázat definování kalendářů";
                case nameof(UserPermissions.ForbidDefineWorkingHours):
                    return "Zakázat definování pracovní doby";
                case nameof(UserPermissions.ForbidDefineActivityCategories):
                    return "Zakázat definování činností a kategorií";
                case nameof(UserPermissions.ForbidCreateHistoricalAppointment):
                    return "Zakázat objednávání do minulosti";
                case nameof(UserPermissions.ForbidClickDocWebCalOpen):
                    return "Zakázat přihlašování do webového kalendáře";
                case nameof(UserPermissions.ForbidClickDocAppApproval):
                    return "Zakázat schvalování objednávek z ClickDoc";
                default:
                    return propertyName;
            }
        }
    }
}
