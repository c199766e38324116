/*
 * Serializable protocol records. ProtocolInfo carries who made an entry, when, from which
 * computer, its protocol type and its short text, and derives a tooltip from them. ChangeItem
 * holds a field label with an old and a new value. HistoryData extends ProtocolInfo with an action
 * type, a ChangeItem list and a description, the same kinds of values that
 * AppointmentChangeManager.GetChanges returns and exposes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EbookingContract
{
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ProtocolInfo
    {
        public ProtocolInfo()
        {
        }

        public ProtocolInfo(string author, DateTime time, ProtocolType type, string _shorttext, string aisAuthUserId, string compName)
        {
            this.Author = author;
            this.ProtocolDateTime = time;
            this.ProtocolType = type;
            this.ShortText = _shorttext;
            AisAuthUserId = aisAuthUserId;
            CompName = compName;
        }
        [DataMember]
        public string AisAuthUserId { get; set; }
        [DataMember]
        public string Author { get; set; }

        [DataMember]
        public string CompName { get; set; }

        [DataMember]
        public DateTime ProtocolDateTime { get; set; }
        [DataMember]
        public ProtocolType ProtocolType { get; set; }
        [DataMember]
        public string ShortText { get; set; }


        /// <summary>
        /// Computed and not a DataMember, so it is rebuilt from the other fields rather than
        /// serialized. It gives one line each for the date-time, the short text, the author, the
        /// user id after "Uživatel:" and the computer after "Počítač:".
        /// </summary>
        public string ToolTipText { get { return string.Format("{0}\n{1}\n{2}\nUživatel: {3}\nPočítač: {4}", ProtocolDateTime, ShortText, Author, AisAuthUserId, CompName); } }
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ChangeItem
    {
        private string _fieldName;
        private string _newValue;
        private string _oldValue;

        /// <summary>
        /// The parameter order is field name, old value, new value.
        /// </summary>
        public ChangeItem(string fieldname, string oldvalue, string newvalue)
        {
            _fieldName = fieldname;
            _oldValue = oldvalue;
            _newValue = newvalue;
        }

        [DataMember]
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        [DataMember]
        public string NewValue
        {
            get { return _newValue; }
            set { _newValue = value; }
        }

        [DataMember]
        public string OldValue
        {
            get { return _oldValue; }
            set { _oldValue = value; }
        }
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class HistoryData : ProtocolInfo
    {
        private ActionType _actionType;
        private List<ChangeItem> _changeList;
        private string _description;

        /// <summary>
        /// Plain history entry: type AppHistory, action Modify, an empty change list and a null
        /// description.
        /// </summary>
        public HistoryData(string author, DateTime time, string _shorttext, string aisAuthUserId, string compName)
            : base(author, time, ProtocolType.AppHistory, _shorttext, aisAuthUserId, compName)
        {
            _actionType = ActionType.Modify;
            _changeList = new List<ChangeItem>();
        }
        /// <summary>
        /// Keeps the given list instance itself, so later changes to that list show through
        /// ChangeList.
        /// </summary>
        public HistoryData(string author, DateTime time, ProtocolType type, string _shorttext, List<ChangeItem> changeList, ActionType actype, string description, string aisAuthUserId, string compName)
            : base(author, time, type, _shorttext, aisAuthUserId, compName)
        {
            _changeList = changeList;
            _actionType = actype;
            _description = description;
        }

        [DataMember]
        public ActionType ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        [DataMember]
        public List<ChangeItem> ChangeList
        {
            get { return _changeList; }
            set { _changeList = value; }
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
