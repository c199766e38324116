/*
 * Opening the print panel, and members of the main model that the print panel (IPrintMainModelParent), the settings form
 * (IImplementationFormModelParent) and the appointment events (IAppointmentEventModelParent) call:
 * storing a print template, storing the users' permissions and showing a sent SMS. Each one
 * forwards to the data manager.
 */
using System;
using System.Collections.Generic;
using cz.valvivex.com.EBooking;

namespace EBooking
{
    public partial class MainWindowModel
    {
        /// <summary>Opens the print panel for the day and calendar under the cursor; its print button opens the print window.</summary>
        public void OpenEmbededPrint()
        {
            var workload = GetPrintWorkload(PrintPlanModeEnum.PrintPlanListEmbedded, CurrentCursorRef != null ? CurrentCursorRef.Date : DateTime.Today,
                CurrentCursorRef != null ? CurrentCursorRef.CalendarId : Guid.Empty);
            EmbededFormsModel.OpenEmbededForm(EmbededFormType.Print, new PrintMainModel(this, workload));
        }

        public void SetPrintTemplate(PrintTemplate template, bool setTemplate, bool setFavourites)
        {
            dataManager.SetPrintTemplate(template, setTemplate, setFavourites);
        }

        /// <summary>Stores the permissions of each user, keyed by the user's AIS id.</summary>
        public void SetUserPermissions(IEnumerable<KeyValuePair<string, UserPermissions>> permisions)
        {
            foreach (KeyValuePair<string, UserPermissions> permission in permisions)
            {
                dataManager.SetUserPermissions(permission.Key, permission.Value);
            }
        }

        /// <summary>Opens the SMS in the SMS module; initialization problems are reported like the other SMS calls.</summary>
        public void ViewSms(Guid smsId)
        {
            var problems = dataManager.ViewSms(smsId, windowHandle.ToInt32());
            if (problems != null && problems.Length > 0)
            {
                var errorMsg = GetEMessageErrorLabelString(problems);
                if (MessageService != null && errorMsg != String.Empty)
                {
                    MessageService("Inicializace modulu SMS se nezdařila.", errorMsg);
                }
            }
        }
    }
}
