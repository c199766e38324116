/*
 * Opens the web-calendar pages for a calendar in the default browser, and reports whether the
 * signed-in user may approve transferred applications. Both open methods first check the
 * ClickDocWebUse role for the given calendar. They then ask dataManager for a user-specific link
 * to a destination page, and fall back to offering the plain login address when no link comes
 * back.
 */
using System;
using cz.valvivex.com.EBooking;
using System.Windows.Threading;
using CalendarCntl.Contract;
using System.ServiceModel;
using System.Diagnostics;
using CxLibrary;
using System.Collections.Concurrent;
using System.Windows;
using valvivex.lib;

namespace EBooking
{
    public partial class MainWindowModel
    {
        public void ClickDocWebCalOpenRequested(Guid calendarId)
        {
            // A failed role check ends the request here. The message is shown only when
            // MessageService is set; otherwise the request ends silently.
            var response = dataManager.IsLoggedUserInRole(EbookingContract.PermissionRole.ClickDocWebCalContributor, null, null, calendarId);
            if (!response.Successful)
            {
                if (MessageService != null) MessageService("Vyžadováno oprávnění", response.ErrorMessage);
                return;
            }

            // Process.Start with a URL hands it to the shell, which opens it in the default
            // browser.
            var openLink = dataManager.GetClickDocWebCalUserLink(calendarId, EbookingContract.ClickDoc.ClickDocLinkDestination.SMART_AGENDA);

            if (!string.IsNullOrEmpty(openLink))
            {
                System.Diagnostics.Process.Start(openLink);
            }
            else
            {
                // Without a user link, the user is offered the base address from the service info
                // URL plus /login, and it opens only if the answer is Yes.
                var url = this.DataManager.GetClickDocInfo().Url + "/login";
                string msg = "Rychlé přihlášení do CLICKDOC přes tuto volbu je dočasně nedostupné.";
                string msg2 = "Pro přihlášení je možné otevřít odkaz:";

                if(MessageBox.Show($"{msg}\n\n{msg2}\n {url}",
                   "Upozornění",
                   MessageBoxButton.YesNo,
                   MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    System.Diagnostics.Process.Start(url);
                }
            }
        }

        /// <summary>
        /// Same flow as ClickDocWebCalOpenRequested, but the link targets the approval request list
        /// instead of the application list.
        /// </summary>
        public void ClickDocWebCalPendingAppsOpenRequested(Guid calendarId)
        {
            var response = dataManager.IsLoggedUserInRole(EbookingContract.PermissionRole.ClickDocWebCalContributor, null, null, calendarId);
            if (!response.Successful)
            {
                if (MessageService != null) MessageService("Vyžadováno oprávnění", response.ErrorMessage);
                return;
            }

            var openLink = dataManager.GetClickDocWebCalUserLink(calendarId, EbookingContract.ClickDoc.ClickDocLinkDestination.PENDING_APPOINTMENTS);

            if (!string.IsNullOrEmpty(openLink))
            {
                System.Diagnostics.Process.Start(openLink);
            }
            else
            {
                var url = this.DataManager.GetClickDocInfo().Url + "/login";
                string msg = "Rychlé přihlášení do CLICKDOC přes tuto volbu je dočasně nedostupné.";
                string msg2 = "Pro přihlášení je možné otevřít odkaz:";

                if(MessageBox.Show($"{msg}\n\n{msg2}\n {url}",
                   "Upozornění",
                   MessageBoxButton.YesNo,
                   MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    System.Diagnostics.Process.Start(url);
                }
            }
        }

        public bool ForbidClickDocAppApproval
        {
            get
            {
                // Evaluated on every read with Guid.Empty as the calendar, so the check is not
                // tied to one calendar and each read asks dataManager again. True means the role
                // check failed.
                return !dataManager.IsLoggedUserInRole(EbookingContract.PermissionRole.ClickDocAppApprovalContributor, null, null, Guid.Empty).Successful;
            }
        }
    }
}
