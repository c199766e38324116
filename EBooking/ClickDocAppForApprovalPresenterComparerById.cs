/*
 * Matches ClickDocAppForApprovalPresenter items by Id alone, for collections and LINQ operations
 * that take an IEqualityComparer.
 */
using cz.valvivex.com.EBooking;
using System;
using System.Collections.Generic;

namespace EBooking
{
    public class ClickDocAppForApprovalPresenterComparerById : IEqualityComparer<ClickDocAppForApprovalPresenter>
    {

        #region IEqualityComparer<ClickDocAppForApprovalPresenter> Members

        public bool Equals(ClickDocAppForApprovalPresenter x, ClickDocAppForApprovalPresenter y)
        {
            // Compares the string forms of the two Ids, ignoring case; hashing uses
            // Id.GetHashCode.
            if (string.Equals(x.Id.ToString(), y.Id.ToString(), StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            return false;
        }

        public int GetHashCode(ClickDocAppForApprovalPresenter obj)
        {
            return obj.Id.GetHashCode();
        }

        #endregion
    }
}
