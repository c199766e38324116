/*
 * Serializable pairing of a to-do task with an activity id and a set of date segments.
 */
using System;
using System.Runtime.Serialization;

using cz.valvivex.com.EBooking;
namespace EbookingContract
{
    /// <summary>
    /// ToDoTaskSatisfactionSugest
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ToDoTaskSatisfactionSugest
    {
        #region Public Properties

        [DataMember]
        public Guid ActivityId { get; set; }

        [DataMember]
        public DateSegmentRef[] Dates { get; set; }

        public string TaskId
        {
            get
            {
                return this.TodoTask.Id;
            }
        }

        [DataMember]
        public ToDoTask TodoTask { get; set; }

        #endregion Public Properties
    }
}
