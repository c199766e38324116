using System;
using System.Runtime.Serialization;

namespace EbookingContract
{
    /// <summary>
    /// This class allows wrapping of ToDoTask with additional info >
    /// like dateTime and operation enumeration for the purpose of
    /// storing task event history
    /// NOT USED
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ToDoTaskEvent
    {
        private DateTime date;
        private string eventType;
        private string relationToApp;
        private ToDoTask toDoTask;

        public ToDoTaskEvent() { }
    }
}
