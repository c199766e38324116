namespace cz.valvivex.com.EBooking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Wrapper for Rule definition
    /// </summary>
    public class WHRuleDefWrapper : WHRuleAbstract
    {
        /// <summary>
        /// Days definitions of the rule
        /// </summary>
        private DayDefinition[] daysDefinitions;

        /// <summary>
        /// Internal rule
        /// </summary>
        private WHRuleDef rule;

        /// <summary>
        /// Initializes a new instance of the <see cref="WHRuleDefWrapper"/> class.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="endDate">The end date.</param>
        public WHRuleDefWrapper(WHRuleDef rule, DateTime endDate)
            : base()
        {
            this.rule = rule;
            this.EndDate = endDate;
            this.daysDefinitions = this.GetAllDateDayDefinitions(rule.DaysDefinitions ?? new DayDefinition[0]);
        }

        /// <summary>
        /// Gets the calendar ID.
        /// </summary>
        /// <value>
        /// The calendar ID.
        /// </value>
        public Guid CalendarID
        {
            get
            {
                return this.rule.CalendarId;
            }
        }

        /// <summary>
        /// Gets or sets the days definitions.
        /// </summary>
        /// <value>
        /// The days definitions.
        /// </value>
        public DayDefinition[] DaysDefinitions
        {
            get
            {
                return this.daysDefinitions;
            }

            set
            {
                this.daysDefinitions = this.GetAllDateDayDefinitions(value ?? new DayDefinition[0]);
            }
        }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid ID
        {
            get
            {
                return this.rule.Id;
            }
        }

        /// <summary>
        /// Gets the rule.
        /// </summary>
        /// <value>
        /// The rule.
        /// </value>
        public WHRuleDef Rule
        {
            get
            {
                return this.rule;
            }
        }

        /// <summary>
        /// Gets the splitted days definitions.
        /// </summary>
        /// <value>
        /// The splitted days definitions.
        /// </value>
        public DayDefinition[] SplittedDaysDefinitions
        {
            get
            {
                return this.rule.SplittedDaysDefinitions;
            }
        }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public override DateTime StartDate
        {
            get
            {
                return this.rule.StartDate;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override WHRuleType Type
        {
            get
            {
                return this.rule.Type;
            }
        }

        /// <summary>
        /// Gets the user ID.
        /// </summary>
        /// <value>
        /// The user ID.
        /// </value>
        public string UserID
        {
            get
            {
                return this.rule.UserID;
            }
        }

        /// <summary>
        /// Gets the calendar WH rule def wrappers.
        /// </summary>
        /// <param name="currentCalendarDef">The current calendar def.</param>
        /// <returns></returns>
        public static WHRuleDefWrapper[] GetCalendarWHRuleDefWrappers(CalendarWHDef currentCalendarDef)
        {
            List<WHRuleDefWrapper> finalRules = new List<WHRuleDefWrapper>();

            foreach (KeyValuePair<string, WHRuleDef[]> pair in currentCalendarDef.UsersWHRules.ToArray())
            {
                finalRules.AddRange(GetWHRuleDefWrappersByUserRules(pair.Value));
            }

            return finalRules.ToArray();
        }

        /// <summary>
        /// Gets the calendar WH rule def wrappers group by user.
        /// </summary>
        /// <param name="currentCalendarDef">The current calendar def.</param>
        /// <returns></returns>
        public static Dictionary<string, WHRuleDefWrapper[]> GetCalendarWHRuleDefWrappersGroupByUser(CalendarWHDef currentCalendarDef)
        {
            Dictionary<string, WHRuleDefWrapper[]> finalRules = new Dictionary<string, WHRuleDefWrapper[]>();

            foreach (var rulepair in currentCalendarDef.UsersWHRules)
            {
                finalRules.Add(rulepair.Key, GetWHRuleDefWrappersByUserRules(rulepair.Value));
            }

            return finalRules;
        }
        /// <summary>
        /// Gets the wh rule def wrappers by user rules.
        /// </summary>
        /// <param name="userWHRules">The user WH rules.</param>
        /// <returns></returns>
        public static WHRuleDefWrapper[] GetWHRuleDefWrappersByUserRules(WHRuleDef[] userWHRules)
        {
            return GetRuleExtendedInfoFromRuleDefs(userWHRules).Select(ruleinfo => new WHRuleDefWrapper(ruleinfo.Rule, ruleinfo.EndDate)).ToArray();
        }

        /// <summary>
        /// Removes the overwritten day definitions.
        /// </summary>
        /// <param name="intersectedRules">The intersected rules.</param>
        /// <param name="updatedWHRuleType">Type of the updated WH rule.</param>
        /// <returns></returns>
        public static WHRuleDefWrapper[] MergeOverwrittenDayDefinitions(WHRuleDefWrapper[] intersectedRules, WHRuleType updatedWHRuleType)
        {
            switch (updatedWHRuleType)
            {
                case WHRuleType.ONE_DAY:
                    {
                        // Edit just day rules happend, there is a possible to edit just rules with same date - so just one rule
                        intersectedRules = intersectedRules.GroupBy(r => r.UserID)
                            .Select(g => g.OrderBy(r => r.Type).FirstOrDefault()).ToArray();
                        break;
                    }

                case WHRuleType.ONE_WEEK:
                    {
                        // Edit just week rules and we have to merge them with conresponding day rules
                        intersectedRules = intersectedRules.GroupBy(r => r.UserID, r => r).SelectMany(g =>
                       {
                           List<WHRuleDefWrapper> allHandledRules = new List<WHRuleDefWrapper>();
                           WHRuleDefWrapper week = g.FirstOrDefault(r => r.Type == WHRuleType.ONE_WEEK);

                           if (week != null)
                           {
                               DayDefinition[] days = g.Where(r => r.Type == WHRuleType.ONE_DAY).SelectMany(r => r.DaysDefinitions).ToArray();

                               week.DaysDefinitions = week.DaysDefinitions.Except(days, new DayDefinitionDayTypeComparer()).Union(days).ToArray();
                               allHandledRules.Add(week);
                           }
                           else
                           {
                               var normalrules = g.Where(r => r.Type == WHRuleType.NORMAL).ToArray();

                               if (normalrules != null && normalrules.Count() > 0)
                               {
                                   var daysizedRules = g.Where(oneDayR => oneDayR.Type == WHRuleType.ONE_DAY).ToArray();

                                   allHandledRules = normalrules.Select(r =>
                                    {
                                        var removedDayRules = daysizedRules.Where(oneDayR => oneDayR.StartDate >= r.StartDate && r.EndDate >= oneDayR.EndDate).ToArray();

                                        daysizedRules = daysizedRules.Except(removedDayRules).ToArray();

                                        var desiredDays = removedDayRules.SelectMany(oneDayR => oneDayR.DaysDefinitions).ToArray();

                                        r.DaysDefinitions = r.DaysDefinitions.Except(desiredDays, new DayDefinitionDayTypeComparer()).Union(desiredDays).ToArray();

                                        return r;
                                    }).ToList();

                                   allHandledRules.AddRange(daysizedRules);
                               }
                               else
                               {
                                   allHandledRules = g.Where(r => r.Type == WHRuleType.ONE_DAY).ToList();
                               }
                           }

                           return allHandledRules;
                       }).ToArray();
                        break;
                    }

                case WHRuleType.NORMAL:
                    {
                        // Edit just normal rules and we have to merge them with conresponding week and day rules
                        intersectedRules = intersectedRules.GroupBy(r => r.UserID, r => r).SelectMany(g =>
                        {
                            List<WHRuleDefWrapper> allHandledRules = new List<WHRuleDefWrapper>();
                            var normalrules = g.Where(r => r.Type == WHRuleType.NORMAL).ToArray();
                            var weekrules = g.Where(r => r.Type == WHRuleType.ONE_WEEK).ToArray();

                            var daysizedRules = g.Where(oneDayR => oneDayR.Type == WHRuleType.ONE_DAY).ToArray();

                            weekrules = weekrules.Select(r =>
                            {
                                var removedDayRules = daysizedRules.Where(oneDayR => oneDayR.StartDate >= r.StartDate && r.EndDate >= oneDayR.EndDate).ToArray();

                                daysizedRules = daysizedRules.Except(removedDayRules).ToArray();

                                var desiredDays = removedDayRules.SelectMany(oneDayR => oneDayR.DaysDefinitions).ToArray();

                                r.DaysDefinitions = r.DaysDefinitions.Except(desiredDays, new DayDefinitionDayTypeComparer()).Union(desiredDays).ToArray();

                                return r;
                            }).ToArray();

                            allHandledRules.AddRange(normalrules);
                            allHandledRules.AddRange(weekrules);
                            allHandledRules.AddRange(daysizedRules);
                            return allHandledRules.ToArray();
                        }).ToArray();
                        break;
                    }
            }

            return intersectedRules;
        }

        /// <summary>
        /// Whether the rule is in force on the date (between its start and end date).
        /// </summary>
        public bool FilterDateRange(DateTime date)
        {
            return this.StartDate.Date <= date.Date && date.Date <= this.EndDate.Date;
        }

        /// <summary>
        /// Marks the rule kept as the user's last shift before leaving the calendar: it applies beyond its date range.
        /// </summary>
        public bool IsLastShiftBeforeLeave { get; set; }

        /// <summary>
        /// The rule id and the day definition for the day (a split odd/even week day falls back to the whole day; a one-day rule has
        /// one definition); null when the rule defines no such day.
        /// </summary>
        public Tuple<Guid, DayDefinition> GetDayDefinitionsByDayOfWeeks(DayOfWeekInIdentifier day)
        {
            var dayDefinition = this.Type == WHRuleType.ONE_DAY
                ? this.DaysDefinitions.FirstOrDefault()
                : this.DaysDefinitions.FirstOrDefault(dd => dd.DayOfWeek == day) ?? this.DaysDefinitions.FirstOrDefault(dd => dd.DayOfWeek == day.GetNormalDayOfWeekByDay());
            return dayDefinition == null ? null : Tuple.Create(this.ID, dayDefinition);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}|{3}", this.Type.ToString(), this.StartDate.ToShortDateString(), this.EndDate.ToShortDateString(), this.ID.ToString("d"));
        }
    }
}
