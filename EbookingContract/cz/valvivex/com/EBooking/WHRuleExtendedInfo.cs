namespace cz.valvivex.com.EBooking
{
    using System;

    /// <summary>
    /// Extended info about Rule
    /// </summary>
    public class WHRuleExtendedInfo
    {
        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the rule.
        /// </summary>
        /// <value>
        /// The rule.
        /// </value>
        public WHRuleDef Rule { get; set; }
    }
}
