namespace cz.valvivex.com.EBooking
{
    using System.Collections.Generic;

    /// <summary>
    /// Comparer, that compares two ID of the object
    /// </summary>
    public class DaySegmentsIDComparer : IEqualityComparer<DaySegmentDef>
    {
        /// <inheritdoc />
        public bool Equals(DaySegmentDef x, DaySegmentDef y) => x.ID == y.ID;

        /// <inheritdoc />
        public int GetHashCode(DaySegmentDef obj) => obj.ID.GetHashCode();
    }
}
