/*
 * Text of an eServices request status (appointmentstatus of the request) in printouts and summaries: the
 * label of the ClickDoc ApprovalStatus it corresponds to (ClickDocApprovalStatusExtraConverter), so web
 * statuses of both kinds read the same and read back as the ApprovalStatus.
 */
using System;
using EBooking.ClickDoc;

namespace EBooking
{
    public static class EsStatusConverter
    {
        /// <summary>
        /// Status filter of GetAppointmentsByXml(esHistoryAppointments) that selects requests in any status.
        /// </summary>
        public static string EsStatusAll() => "all";

        /// <summary>
        /// Label of an eServices request status (requested, accepted, cancelled, ...).
        /// </summary>
        public static string ToEnumStatus(string esStatus)
        {
            switch ((esStatus ?? "").Trim().ToLowerInvariant())
            {
                case "requested":
                case "adjusted_requested":
                    return ClickDocApprovalStatusExtraConverter.ToString(ApprovalStatus.Cekajici);
                case "accepted":
                case "auto_accepted":
                    return ClickDocApprovalStatusExtraConverter.ToString(ApprovalStatus.Schvaleno);
                case "rejected":
                    return ClickDocApprovalStatusExtraConverter.ToString(ApprovalStatus.Zamitnuto);
                case "cancelled":
                case "adjusted_cancelled":
                case "withdrawn":
                    return ClickDocApprovalStatusExtraConverter.ToString(ApprovalStatus.Zruseno);
                default:
                    return esStatus;
            }
        }
    }
}
