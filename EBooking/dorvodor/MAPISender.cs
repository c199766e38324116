/*
 * Opens a compose window through Simple MAPI. SendEmail fills a MapiMessage with subject and body,
 * and the helpers copy attachment and recipient descriptors into unmanaged arrays that they hang
 * on the message. MAPISendMail is then called with no session and no parent window. The three
 * nested classes mirror the native structures field for field, so their order and types must not
 * change.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace dorvodor
{
    public class MAPISender : EmailSenderBase
    {
        #region Sending using MAPI

        /// <summary>
        /// type LoginUI indicates the user interface performs a login.
        /// </summary>
        public const int MAPI_LOGON_UI = 0x00000001;

        [DllImport("MAPI32.DLL")]
        public static extern int MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, int flFlags, int ulReserved);

        private const int MAPI_DIALOG = 0x00000008;

        private const int MAPI_USER_ABORT = 1;

        /// <summary>
        /// Sequential layout with the default Ansi char set, so each string field is marshaled as a
        /// pointer to an ANSI string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
        #endregion

        public override void SendEmail(Email email)
        {
            if (email == null)
                throw new ArgumentNullException("email");

            IntPtr sess = new IntPtr(0);
            IntPtr hwnd = new IntPtr(0);

            MapiMessage msg = new MapiMessage();
            msg.subject = email.Subject;
            msg.noteText = email.Body;

            int iRes;
            try
            {
                var attachments = this.getAllAttachments(email);
                this.addAttachments(msg, attachments);
                this.addRecipients(msg, email.Recipients);

                // MAPI_DIALOG | MAPI_LOGON_UI is 9: the user sees the compose dialog and, if needed, a
                // logon prompt.
                iRes = MAPISendMail(sess, hwnd, msg, (MAPI_DIALOG | MAPI_LOGON_UI), 0);
            }
            finally
            {
                freeDescriptors(msg.files, msg.fileCount, typeof(MapiFileDesc));
                freeDescriptors(msg.recips, msg.recipCount, typeof(MapiRecipDesc));
            }

            // A closed compose dialog (MAPI_USER_ABORT) is the user's choice, not a failure.
            if (iRes != 0 && iRes != MAPI_USER_ABORT)
                throw new EmailClientNotFoundException("Emailový program zprávu nepřevzal (chyba MAPI " + iRes + ").");
        }

        private static void freeDescriptors(IntPtr block, int count, Type type)
        {
            if (block == IntPtr.Zero)
                return;
            int size = Marshal.SizeOf(type);
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure((IntPtr)((long)block + (long)i * size), type);
            Marshal.FreeHGlobal(block);
        }

        private void addAttachments(MapiMessage msg, string[] attachments)
        {
            if (attachments != null && attachments.Length > 0)
            {
                int recipCount = attachments.Length;

                int fileDescSize = Marshal.SizeOf(typeof(MapiFileDesc));
                // One block holds all descriptors back to back: with descriptor size s, the second
                // is written at offset s and the third at 2s.
                IntPtr intPtr = Marshal.AllocHGlobal(fileDescSize * recipCount);

                var basePtrIntFileDesc = (long)intPtr;

                foreach (var att in attachments)
                {
                    MapiFileDesc fileDesc = new MapiFileDesc();
                    // Position -1 tells MAPI not to place the attachment inside the body text.
                    fileDesc.position = -1;

                    string filePath = att;

                    var fileName = System.IO.Path.GetFileName(filePath);

                    // name is the label shown for the attachment, path the file that is read.
                    fileDesc.name = fileName;
                    fileDesc.path = filePath;

                    // false because the freshly allocated block holds no earlier structure to
                    // release.
                    Marshal.StructureToPtr(fileDesc, (IntPtr)basePtrIntFileDesc, false);

                    basePtrIntFileDesc += fileDescSize;
                }

                msg.files = intPtr;
                msg.fileCount = recipCount;
            }
        }

        private void addRecipients(MapiMessage msg, string[] recipients)
        {
            if (recipients != null && recipients.Length > 0)
            {
                int recipCount = recipients.Length;

                int recipDescSize = Marshal.SizeOf(typeof(MapiRecipDesc));
                IntPtr intPtr = Marshal.AllocHGlobal(recipDescSize * recipCount);

                var basePtrIntRecipDesc = (long)intPtr;

                foreach (var recip in recipients)
                {
                    // A single recipient goes in as To, several as Bcc; only name is set and the
                    // address field stays null.
                    var mrd = new MapiRecipDesc { recipClass = (recipCount == 1 ? (int)MapiRecipType.To : (int)MapiRecipType.Bcc), name = recip };
                    Marshal.StructureToPtr(mrd, (IntPtr)basePtrIntRecipDesc, false);

                    basePtrIntRecipDesc += recipDescSize; // next recip
                }

                msg.recips = intPtr;
                msg.recipCount = recipCount;
            }
        }
    }
}
