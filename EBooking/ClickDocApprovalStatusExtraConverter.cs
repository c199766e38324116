using System;
using System.Linq;
using EBooking.ClickDoc;

namespace EBooking
{
    /// <summary>
    /// Converts a ClickDoc request's approval status to the text shown in the "web status" print
    /// column (PrintDataDef.StatusWeb) and that text, or the status name, back to the status.
    /// </summary>
    public static class ClickDocApprovalStatusExtraConverter
    {
        private static readonly string[] labels = { string.Empty, "Čekající", "Schváleno", "Zamítnuto", "Zrušeno" };

        public static string ToString(ApprovalStatus status)
        {
            int index = (int)status;
            return index >= 0 && index < labels.Length ? labels[index] : status.ToString();
        }

        /// <summary>Unknown or empty text gives ApprovalStatus.None.</summary>
        public static ApprovalStatus ToClickDocApprovalStatus(string statusWeb)
        {
            if (string.IsNullOrWhiteSpace(statusWeb))
            {
                return ApprovalStatus.None;
            }
            string text = statusWeb.Trim();
            foreach (ApprovalStatus status in Enum.GetValues(typeof(ApprovalStatus)).Cast<ApprovalStatus>())
            {
                if (string.Equals(text, ToString(status), StringComparison.CurrentCultureIgnoreCase)
                    || string.Equals(text, status.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return status;
                }
            }
            return ApprovalStatus.None;
        }
    }
}
