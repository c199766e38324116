/*
 * Treats two unknown-patient presenters as equal when their appointment Ids match, so Distinct or
 * hash sets keep one per appointment.
 */
using System;
using System.Collections.Generic;

namespace EBooking
{
    public class UnknownPatientPresenterComparerById : IEqualityComparer<UnknownPatientPresenter>
    {
        #region IEqualityComparer<UnknownPatientPresenter> Members

        public bool Equals(UnknownPatientPresenter x, UnknownPatientPresenter y)
        {
            // A case-insensitive comparison of the Guid strings matches plain Guid equality, so
            // hashing the Guid stays consistent with it.
            if (string.Equals(x.Id.ToString(), y.Id.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        public int GetHashCode(UnknownPatientPresenter obj)
        {
            return obj.Id.GetHashCode();
        }

        #endregion IEqualityComparer<UnknownPatientPresenter> Members
    }
}
