/*
 * Holds one audit record of a change to a document: which document and type, the action, when,
 * who, from which computer and the change text.
 */
using System;

namespace EBooking
{
   public class ChangeTicket
   {
        public ChangeTicket()
        {

        }

        public static string[] GetTableDescription()
        {
            // These column names follow a different order than the properties below and map to
            // them by name, e.g. doc_id to DocId.
            string[] ret = {
 				"doc_id",
				"doc_type",
				"action_type",
				"time_stamp",
				"author_id",
				"comp_name",
				"change_record",
                "ais_auth_user_id"
			};
            return ret;
        }

        public EbookingContract.ActionType ActionType { get; set; }
        public string AisAuthUserId { get; set; }
        public string AuthorId { get; set; }
        public string ChangeRecord { get; set; }
        public string CompName { get; set; }
        public Guid DocId { get; set; }
        public EbookingContract.DocType DocType { get; set; }
        public DateTime TimeStamp { get; set; }
   }
}
