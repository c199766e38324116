/*
 * Chooses a mail program and a matching sender. BuildEmailSender first asks getBestEmailProgram
 * for an EmailClient, which draws on GetAllAvailablePrograms and the registry associations. It
 * then maps the client's type to a sender and, when none fits, falls back on the client's
 * start-method flags. The result is kept in EmailSender, the only state, which stays null until
 * BuildEmailSender has run. Each call reads the registry afresh through new RegistryManager
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorvodor;

namespace dorvodor
{
    public class EmailSenderBuilder
    {
        private IEmailSender emailSender;
        public IEmailSender EmailSender
        {
            get { return this.emailSender; }
        }

        /// <summary>
        /// Only the preferred client's ClientType is looked at. EmailSender ends up null when the
        /// chosen type has no sender here and its flags hold neither MAPI nor MAILTO.
        /// getBestEmailProgram throws EmailClientNotFoundException when no program is listed.
        /// </summary>
        public void BuildEmailSender(EmailClient preferedProgram = null)
        {
            var emailSender = default(IEmailSender);

            // Vybrat nejlepší preferovaný
            EmailClient emailClient = this.getBestEmailProgram(preferedProgram);

            // Najít email sendera pro daný email klient podle podmínek pro odeslání
            RegistryManager regMngr = new RegistryManager();
            EmailClientType currentEmailProgram = emailClient.ClientType;
            switch (currentEmailProgram)
            {
                case EmailClientType.MS_OUTLOOK:
                    Version msVersion = regMngr.GetMSOutlookVersion();
                    // An MS_OUTLOOK client uses COM automation only at version 12 or later; an
                    // unknown or older version leaves the sender null for the fallback below.
                    if (msVersion != null && msVersion.CompareTo(new Version("12.0.0.0")) >= 0)
                    {
                        emailSender = new OutlookSenderDispatched();
                    }
                    break;
                case EmailClientType.THUNDERBIRD:
                    emailSender = new ThunderbirdSender(); break;
                case EmailClientType.WINDOWSLIVE:
                    // A WINDOWSLIVE client that is the MAPI handler is left to the fallback, which
                    // then picks MAPISender.
                    if (!emailClient.StartMethodType.HasFlag(EmailStartMethodType.MAPI))
                    {
                        emailSender = new WindowsLiveMailSender();
                    }
                    break;
                default: break;
            }

            // pokud se nepovedlo vybrat klienta, vyber alespon natvrdo MAPI
            if (emailSender == null)
            {
                // MAPI is tried before MAILTO, so a client flagged with both gets MAPISender;
                // THUNDERBIRD always gets its own sender and never reaches this.
                if (emailClient.StartMethodType.HasFlag(EmailStartMethodType.MAPI))
                {
                    emailSender = new MAPISender();
                }
                else if (emailClient.StartMethodType.HasFlag(EmailStartMethodType.MAILTO))
                {
                    emailSender = new MailtoSender();
                }
            }

            this.emailSender = emailSender;
        }

        /// <summary>
        /// Each well-known installed type is listed with NATIVE, plus MAPI or MAILTO when it is the
        /// registered handler. A handler not yet represented by a flag is added from its
        /// association, the MAPI one at the front and the mailto one at the end. E.g. installed A
        /// and B, MAPI handler C and mailto handler B give C, A (NATIVE), B (NATIVE and MAILTO).
        /// </summary>
        public EmailClient[] GetAllAvailablePrograms()
        {
            List<EmailClient> allEmailClients = new List<EmailClient>();

            RegistryManager regMngr = new RegistryManager();

            EmailClient mapiAssociation = regMngr.GetMAPIAssociation();
            EmailClient mailtoAssociation = regMngr.GetMailtoAssociationProgram();
            var insalledOnes = regMngr.GetWellKnownInstalledMailClientTypes();

            foreach (EmailClientType clientType in insalledOnes)
            {
                EmailClient ec =  new EmailClient(clientType);
                ec.StartMethodType = EmailStartMethodType.NATIVE;
                if (mapiAssociation.ClientType == clientType)
                {
                    ec.StartMethodType |= EmailStartMethodType.MAPI;
                }
                if (mailtoAssociation.ClientType == clientType)
                {
                    ec.StartMethodType |= EmailStartMethodType.MAILTO;
                }
                allEmailClients.Add(ec);
            }

            if (mapiAssociation.ClientType != EmailClientType.NONE)
            {
                if (!allEmailClients.Any(ec => ec.StartMethodType.HasFlag(EmailStartMethodType.MAPI)))
                {
                    allEmailClients.Insert(0, mapiAssociation);
                }
            }

            if (mailtoAssociation.ClientType != EmailClientType.NONE)
            {
                if (!allEmailClients.Any(ec => ec.StartMethodType.HasFlag(EmailStartMethodType.MAILTO)))
                {
                    allEmailClients.Add(mailtoAssociation);
                }
            }

            return allEmailClients.ToArray();
        }

        /// <summary>
        /// Vybere nejlepší emailový klient podle požadovaného modu na startování
        /// </summary>
        /// <param name="preferedProgram"></param>
        /// <returns></returns>
        private EmailClient getBestEmailProgram(EmailClient preferedProgram)
        {
            // A null preference uses the association-based pick. MAPICLIENT and MAILTOCLIENT ask
            // for the first listed program with that flag and fall back to the association-based
            // pick, and any other type must match exactly. Whatever is still null becomes the
            // first listed program, and an empty list throws.
            EmailClient bestPick = null;

            EmailClient[] allPrograms = this.GetAllAvailablePrograms();

            if (preferedProgram == null)
            {
                bestPick = getBestEmailProgram(allPrograms);
            }
            else if (preferedProgram.ClientType == EmailClientType.MAPICLIENT)
            {
                // List order matters here: a MAPI handler added from its association sits first.
                EmailClient nativeMapiProgram = allPrograms.Where(p => p.StartMethodType.HasFlag(EmailStartMethodType.MAPI)).FirstOrDefault<EmailClient>();
                if (nativeMapiProgram == null)
                {
                    bestPick = getBestEmailProgram(allPrograms);
                }
                else
                {
                    bestPick = nativeMapiProgram;
                }
            }
            else if (preferedProgram.ClientType == EmailClientType.MAILTOCLIENT)
            {
                EmailClient mailtoProgram = allPrograms.Where(p => p.StartMethodType.HasFlag(EmailStartMethodType.MAILTO)).FirstOrDefault<EmailClient>();
                if (mailtoProgram == null)
                {
                    bestPick = getBestEmailProgram(allPrograms);
                }
                else
                {
                    bestPick = mailtoProgram;
                }
            }
            else
            {
                // When the preferred type is not installed this yields null and the first listed
                // program is used.
                bestPick = allPrograms.Where(p => p.ClientType == preferedProgram.ClientType).FirstOrDefault<EmailClient>();
            }

            if (bestPick == null)
            {
                if (allPrograms.Length != 0)
                {
                    bestPick = allPrograms[0];
                }
                else
                {
                    throw new EmailClientNotFoundException("Nebyl nalezen odpovídajíci emailový program.");
                }
            }

            return bestPick;
        }

        /// <summary>
        /// Vybere nejlepší emailový klient
        /// </summary>
        /// <param name="allPrograms"></param>
        /// <returns></returns>
        private EmailClient getBestEmailProgram(EmailClient[] allPrograms)
        {
            // Queries the registry again instead of reading the flags in allPrograms: the MAPI
            // handler wins, then the mailto handler, then the first listed program. It returns the
            // association objects themselves, and null only when neither handler exists and the
            // list is empty.
            RegistryManager regMngr = new RegistryManager();
            EmailClient bestProgram = null;

            // Vem MAPI pokud je definován
            EmailClient mapiAssociation = regMngr.GetMAPIAssociation();
            if (mapiAssociation.ClientType == EmailClientType.NONE)
            {
                EmailClient mailtoAssociation = regMngr.GetMailtoAssociationProgram();
                if (mailtoAssociation.ClientType == EmailClientType.NONE)
                {
                    if (allPrograms.Length != 0)
                    {
                        bestProgram = allPrograms[0];
                    }
                }
                else
                {
                    bestProgram = mailtoAssociation;
                }
            }
            else
            {
                bestProgram = mapiAssociation;
            }

            return bestProgram;
        }
    }
}
