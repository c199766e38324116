/*
 * Works out the date range of each working-hours rule and expands a rule's day definitions into a
 * full set for its days. GetRuleExtendedInfoFromRuleDefs orders one user's rules by start date and
 * pairs each rule with an end date, and WHRuleDefWrapper builds its wrappers from those pairs.
 * GetAllDateDayDefinitions reads the virtual Type and StartDate, and WHRuleDefWrapper calls it
 * whenever its day definitions are set. It fills gaps through AddActiveDayDefsToList so that each
 * requested day identifier has an entry.
 */
namespace cz.valvivex.com.EBooking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EbookingContract;

    /// <summary>
    /// Base class for work with WHRule objects
    /// </summary>
    public class WHRuleAbstract
    {
        /// <summary>
        /// The end date used for rules without an explicit end.
        /// </summary>
        public static DateTime END_DATE = new DateTime(2099, 1, 1);

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        public virtual DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public virtual WHRuleType Type { get; set; }

        /// <summary>
        /// Gets the rule extended info from rule defs.
        /// </summary>
        /// <param name="userWHRules">The user WH rules.</param>
        /// <returns></returns>
        public static WHRuleExtendedInfo[] GetRuleExtendedInfoFromRuleDefs(WHRuleDef[] userWHRules)
        {
            var tempRules = new Queue<WHRuleExtendedInfo>();

            // OrderBy is stable, so rules with equal start dates keep their input order, and that
            // order decides which rule counts as next or last.
            var allrules = userWHRules.OrderBy(r => r.StartDate).ToArray();

            for (int i = 0; i < allrules.Count(); i++)
            {
                WHRuleDef rule = allrules.ElementAt(i);

                var enddate = new DateTime?();

                // The type checks come before the last-position check, so a one-day or one-week
                // rule keeps its short range even when it is the latest rule.
                if (rule.Type == WHRuleType.ONE_DAY)
                {
                    enddate = rule.StartDate;
                }
                else if (rule.Type == WHRuleType.ONE_WEEK)
                {
                    // A one-week rule covers seven days inclusive: starting on day 1, it ends on
                    // day 7.
                    enddate = rule.StartDate.AddDays(6);
                }
                else if (i == allrules.Count() - 1)
                {
                    enddate = END_DATE;
                }
                else
                {
                    // Only a later NORMAL rule ends this one, so later one-day and one-week rules
                    // fall inside its range. Example: normal rules starting on day 1 and day 10,
                    // with a one-day rule on day 5 between them, give the first normal rule an end
                    // of day 9.
                    bool found = false;

                    for (int j = i + 1; j < allrules.Count(); j++)
                    {
                        if (allrules.ElementAt(j).Type == WHRuleType.NORMAL)
                        {
                            enddate = allrules.ElementAt(j).StartDate.AddDays(-1);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        enddate = END_DATE;
                    }
                }

                // Every branch above assigns enddate, so reading Value here does not throw.
                tempRules.Enqueue(new WHRuleExtendedInfo() { Rule = rule, EndDate = enddate.Value });
            }

            return tempRules.ToArray();
        }

        /// <summary>
        /// Gets all date day definitions.
        /// </summary>
        /// <param name="dayDefs">The day defs.</param>
        /// <returns></returns>
        public DayDefinition[] GetAllDateDayDefinitions(DayDefinition[] dayDefs)
        {
            List<DayDefinition> ddList = new List<DayDefinition>();

            if (Type == WHRuleType.ONE_DAY)
            {
                // A one-day rule keeps only its first definition, and any further ones are
                // dropped.
                if (dayDefs.Count() > 0)
                {
                    ddList.Add(dayDefs[0]);
                }
                else
                {
                    // With no definition given, an empty one is made for the weekday of the start
                    // date, with Guid.Empty as its identifier.
                    DayOfWeekInIdentifier dow = StartDate.DayOfWeek.ConvertFromDayOfWeek();
                    ddList.Add(new DayDefinition(Guid.Empty, dow, new DaySegmentDef[] { }));
                }
            }
            else
            {
                // The seven identifiers are added in this fixed order, so the order of the result
                // does not depend on the order of the input.
                this.AddActiveDayDefsToList(DayOfWeekInIdentifier.PONDELI, ddList, dayDefs);
                this.AddActiveDayDefsToList(DayOfWeekInIdentifier.UTERY, ddList, dayDefs);
                this.AddActiveDayDefsToList(DayOfWeekInIdentifier.STREDA, ddList, dayDefs);
                this.AddActiveDayDefsToList(DayOfWeekInIdentifier.CTVRTEK, ddList, dayDefs);
                this.AddActiveDayDefsToList(DayOfWeekInIdentifier.PATEK, ddList, dayDefs);
                this.AddActiveDayDefsToList(DayOfWeekInIdentifier.SOBOTA, ddList, dayDefs);
                this.AddActiveDayDefsToList(DayOfWeekInIdentifier.NEDELE, ddList, dayDefs);
            }

            return ddList.Select(dd => dd.CloneUsingDataContractSerializer()).ToArray();
        }

        /// <summary>
        /// Adds the active day defs to list.
        /// </summary>
        /// <param name="day">The day.</param>
        /// <param name="list">The list.</param>
        /// <param name="originalArray">The original array.</param>
        public void AddActiveDayDefsToList(DayOfWeekInIdentifier day, List<DayDefinition> list, DayDefinition[] originalArray)
        {
            // An exact match wins, so any definitions under the split identifiers of that day are
            // then ignored.
            var dayDef = originalArray.FirstOrDefault(dd => dd.DayOfWeek == day);

            if (dayDef == null)
            {
                DayOfWeekInIdentifier[] splittedDayIdentifiers = day.SplitDayOfWeekInIdentifier();

                DayDefinition[] splittedDayDefs = originalArray.Where(dd => splittedDayIdentifiers.Contains(dd.DayOfWeek)).ToArray();

                if (splittedDayDefs == null || splittedDayDefs.Count() == 0)
                {
                    // When neither the day nor any of its split identifiers has a definition, a
                    // single empty placeholder stands for the whole day.
                    list.Add(new DayDefinition(Guid.Empty, day, new DaySegmentDef[] { }));
                }
                else
                {
                    // If at least one split identifier has a definition, each split identifier
                    // gets an entry, in the order SplitDayOfWeekInIdentifier returns them, with
                    // empty placeholders for the missing ones.
                    DayDefinition[] customDayDefs = splittedDayIdentifiers.Select(splittedDayIdentifier =>
                     {
                         DayDefinition tmp = splittedDayDefs.FirstOrDefault(dd => dd.DayOfWeek == splittedDayIdentifier);

                         if (tmp == null)
                         {
                             tmp = new DayDefinition(Guid.Empty, splittedDayIdentifier, new DaySegmentDef[] { });
                         }

                         return tmp;
                     }).ToArray();

                    list.AddRange(customDayDefs);
                }
            }
            else
            {
                list.Add(dayDef);
            }
        }
    }
}
