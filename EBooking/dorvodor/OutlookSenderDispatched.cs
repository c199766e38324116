/*
 * Prepares a message in the desktop client through late-bound COM. It creates the application
 * object from its ProgID, asks it for a mail item, sets Subject and Body, and adds recipients and
 * attachments through their collections. It then calls Display, which shows the draft to the user
 * instead of sending it. All member calls go through InvokeMember, so no interop assembly is
 * referenced and a wrong member name only fails at run time.
 */
using System;
using System.Reflection;

namespace dorvodor
{
    public class OutlookSenderDispatched : EmailSenderBase
    {
        public override void SendEmail(Email email)
        {
            if (email == null)
                throw new ArgumentNullException("email");

            Type typeObj = Type.GetTypeFromProgID("Outlook.Application");

            // GetTypeFromProgID returns null when the ProgID is not registered.
            if (typeObj == null)
            {
                throw new Exception("Neexistuje typ objektu Outlook.Application");
            }

            Object objApp = Activator.CreateInstance(typeObj);
            if (objApp == null)
            {
                throw new Exception("Nepodarilo sa vytvorit objekt Outlook.Application");
            }

            // CreateItem takes the item kind as an integer, cast from OutlookItemType.
            Object objMail = objApp.GetType().InvokeMember("CreateItem", BindingFlags.InvokeMethod, null, objApp, new object[] { (int)OutlookItemType.OlMailItem });

            Type mailType = objMail.GetType();

            //Method: Display Send
            mailType.InvokeMember("Subject", BindingFlags.SetProperty, null, objMail, new object[] { email.Subject });
            mailType.InvokeMember("Body", BindingFlags.SetProperty, null, objMail, new object[] { email.Body });

            this.addRecipientsToEmail(objMail, email.Recipients);

            var attachments = this.getAllAttachments(email);
            addAttachmentsToEmail(objMail, attachments);

            mailType.InvokeMember("Display", BindingFlags.InvokeMethod, null, objMail, null);
        }

        private void addAttachmentsToEmail(object emailObj, string[] attachments)
        {
            if (attachments != null)
            {
                // Each Add passes the path plus olByValue, so the file's content is embedded in
                // the item; a null array adds nothing.
                Object Attachments = emailObj.GetType().InvokeMember("Attachments", BindingFlags.GetProperty, null, emailObj, null);
                foreach (var att in attachments)
                {
                    Attachments.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, Attachments,
                        new Object[] { att, (int)OutlookAttachmentType.olByValue });
                }
            }
        }

        private void addRecipientsToEmail(object emailObj, string[] recipients)
        {
            if (recipients != null && recipients.Length > 0)
            {
                //Recepients collection
                Object objRecepient = emailObj.GetType().InvokeMember("Recipients", BindingFlags.GetProperty, null, emailObj, null);

                // One recipient becomes To; several are each added as BCC, matching the other
                // senders.
                if (recipients.Length == 1)
                {
                    //to (add method returns the appended Recepient object)
                    Object objTo = objRecepient.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRecepient, new Object[] { recipients[0] });
                    objTo.GetType().InvokeMember("Type", BindingFlags.SetProperty, null, objTo, new Object[] { (int)OutlookMessageRecipientType.olTo });
                }
                else // BCC
                {
                    foreach (var recip in recipients)
                    {
                        //to (add method returns the appended Recepient object)
                        Object objTo = objRecepient.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, objRecepient, new Object[] { recip });
                        objTo.GetType().InvokeMember("Type", BindingFlags.SetProperty, null, objTo, new Object[] { (int)OutlookMessageRecipientType.olBCC });
                    }
                }

                // Zpracování recipientů
                objRecepient.GetType().InvokeMember("ResolveAll", BindingFlags.InvokeMethod, null, objRecepient, null);
            }
        }
    }
}
