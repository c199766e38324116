namespace cz.valvivex.com.EBooking
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Working hours information of a user
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class UserWHInfoDef
    {
        /// <summary>User id of a working-hours request for no particular user (all users of the calendar).</summary>
        public const string NO_USERID = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserWHInfoDef"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="esname">The esname.</param>
        public UserWHInfoDef(User user, string esname)
            : this(user, esname, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserWHInfoDef"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="esname">The esname.</param>
        /// <param name="hasescal">if set to <c>true</c> [hasescal].</param>
        public UserWHInfoDef(User user, string esname, bool hasescal)
        {
            this.User = user;
            this.UserEsName = esname;
            this.HasEsCalendar = hasescal;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserWHInfoDef"/> class.
        /// </summary>
        public UserWHInfoDef()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether [has es calendar].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [has es calendar]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool HasEsCalendar { get; set; }

        /// <summary>
        /// Gets the name of the real es.
        /// </summary>
        /// <value>
        /// The name of the real es.
        /// </value>
        public string RealEsName
        {
            get
            {
                string esname = UserEsName;
                if (string.IsNullOrEmpty(esname))
                {
                    esname = this.User.Name;
                }

                return esname;
            }
        }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        [DataMember]
        public User User { get; set; }

        /// <summary>
        /// Gets or sets the name of the user es.
        /// </summary>
        /// <value>
        /// The name of the user es.
        /// </value>
        [DataMember]
        public string UserEsName { get; set; }

        /// <summary>
        /// Gets the table description.
        /// </summary>
        /// <returns></returns>
        public static string[] GetTableDescription()
        {
            return new string[]
            {
                "user_id", "es_name"
            };
        }

        /// <summary>
        /// Creates the database record.
        /// </summary>
        /// <returns></returns>
        public object[] CreateDbRecord()
        {
            object[] record = new object[UserWHInfoDef.GetTableDescription().Length];

            record[0] = this.User.AisId;
            record[1] = this.UserEsName;

            return record;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}", this.User.Name, this.User.AisId, this.UserEsName);
        }
    }
}
