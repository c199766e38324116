/*
 * Describes one mail program for selection: ClientType says which program it is, StartMethodType
 * says how it can be launched, and ClientName gives a display name. ToString joins type, start
 * method and name with " | ". For a type without a label, such as NONE, and no explicit name, the
 * third part is empty.
 */
namespace dorvodor
{
    public class EmailClient
    {
        /// <summary>
        /// NONE is the value the builder treats as no registered association.
        /// </summary>
        public EmailClient()
            : this(EmailClientType.NONE)
        { }

        public EmailClient(EmailClientType ect)
        {
            this.ClientType = ect;
        }

        public string ClientName
        {
            get
            {
                // An explicit name wins; null or empty falls back to the label for ClientType, so
                // setting an empty name restores the default.
                string name = this.clientName;
                if (string.IsNullOrEmpty(name))
                {
                    switch (this.ClientType)
                    {
                        case EmailClientType.MS_OUTLOOK:
                            name = "Microsoft Outlook";
                            break;
                        case EmailClientType.OUTLOOK_EXPR:
                            name = "Outlook Express";
                            break;
                        case EmailClientType.THUNDERBIRD:
                            name = "Thunderbird";
                            break;
                        case EmailClientType.WINDOWSLIVE:
                            name = "Windows Live Mail";
                            break;
                        case EmailClientType.WIN8MAIL:
                            name = "Mail";
                            break;
                        default:
                            break;
                    }
                }
                return name;
            }
            set
            {
                this.clientName = value;
            }
        }

        private string clientName;

        public EmailClientType ClientType
        {
            get;
            set;
        }

        public EmailStartMethodType StartMethodType { get; set; }

        public override string ToString()
        {
            return string.Format("{0} | {1} | {2}", this.ClientType.ToString(), this.StartMethodType.ToString(), this.ClientName);
        }
    }
}
