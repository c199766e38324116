/*
 * Groups time segment definitions under one start date and repeat period. Each group gets a fresh
 * Guid and a display label for its period.
 */
using System;
using System.Collections.Generic;

using cz.valvivex.com.EBooking;

namespace EBooking.Forms {
    class TimeSegDefsSet {
        public Guid Id;
        RepeatPeriod repetition;
        public List<TimeSegmentDef> segDataList = new List<TimeSegmentDef>();

        /// <summary>
        /// Leaves StartDate at DateTime.MinValue and repetition at the enum's default value until
        /// they are set.
        /// </summary>
        public TimeSegDefsSet() 
        {
            Id = Guid.NewGuid();
        }

        public TimeSegDefsSet(DateTime dp , RepeatPeriod rp) 
        {
            StartDate = dp;
            repetition = rp;
            Id = Guid.NewGuid();
        }

        public RepeatPeriod Repetition 
        {
            get { return repetition; }
            set { repetition = value; }
        }


        /// <summary>
        /// Maps each known repetition value to its display label; any other value gives an empty
        /// string.
        /// </summary>
        public string RepetText
        {
            get 
            {
                if (repetition == RepeatPeriod.Weekly) return "Týdně";
                else if (repetition == RepeatPeriod.Odd) return "Lichý týden";
                else if (repetition == RepeatPeriod.Even) return "Sudý týden";
                else if (repetition == RepeatPeriod.None) return "Žádné - pouze tento den";
                return "";
            }
        }

        public DateTime StartDate
        {
            get;
            set;
        }
    }
}
