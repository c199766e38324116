/*
 * Wraps an ActivityType and exposes its fields as data-contract properties, so the wrapper can be
 * serialized while reading and writing the wrapped instance. Every property getter and setter goes
 * straight to the inner object. Only Note is publicly settable; label, duration, color and
 * calendar change together through Update, which also issues a new Id. Clone and
 * CloneInternalActivity both work on the object returned by CloneUsingDataContractSerializer
 * rather than on the wrapped instance itself.
 */
using System;
using System.Runtime.Serialization;
using EbookingContract;

namespace cz.valvivex.com.EBooking
{
    /// <summary>
    /// Represents activity defined in schedule
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class ActivityWHDef
    {
        /// <summary>
        /// This is the backing object for every property, and it is non-null after either
        /// constructor or after deserialization.
        /// </summary>
        private ActivityType inner;

        public ActivityWHDef() : this(null)
        {
        }

        public ActivityWHDef(ActivityType inner)
        {
            if (inner == null)
            {
                this.inner = new ActivityType();
            }
            else
            {
                this.inner = inner;
            }
        }

        public static ActivityWHDef DefaultActivity
        {
            // Builds a new instance on each read, so a caller that changes Note on it does not
            // affect later callers.
            get
            {
                return new ActivityWHDef(new ActivityType
                {
                    Id = Guid.Parse("52EFE091-121D-4F4A-BB7D-30E66F833F42"),
                    CalendarId = Guid.Empty,
                    Label = "Činnost",
                    Duration = 15,
                    Color = default(AppointmentFace)
                });
            }
        }

        [DataMember]
        public Guid CalendarId
        {
            get
            {
                return inner.CalendarId;
            }
            // The private setter lets the data-contract serializer fill the field while keeping
            // other code from setting it directly.
            private set
            {
                inner.CalendarId = value;
            }
        }

        [DataMember]
        public AppointmentFace Color
        {
            get
            {
                return inner.Color;
            }
            private set
            {
                inner.Color = value;
            }
        }

        [DataMember]
        public int Duration
        {
            get
            {
                return inner.Duration;
            }
            private set
            {
                inner.Duration = value;
            }
        }

        [DataMember]
        public Guid Id
        {
            get
            {
                return inner.Id;
            }
            private set
            {
                inner.Id = value;
            }
        }

        [DataMember]
        public string Label
        {
            get
            {
                return inner.Label;
            }
            private set
            {
                inner.Label = value;
            }
        }

        [DataMember]
        public string Note
        {
            get
            {
                return inner.Note;
            }
            set
            {
                inner.Note = value;
            }
        }

        /// <summary>
        /// The data-contract serializer does not run constructors, so without this the private
        /// setters would write into a null inner object during deserialization.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            inner = new ActivityType();
        }

        public ActivityWHDef Clone()
        {
            return new ActivityWHDef(inner.CloneUsingDataContractSerializer());
        }

        /// <summary>
        /// For WCF purposes
        /// </summary>
        /// <returns></returns>
        public ActivityType CloneInternalActivity()
        {
            return inner.CloneUsingDataContractSerializer();
        }

        public override bool Equals(object obj)
        {
            var editedEntity = obj as ActivityWHDef;

            var isAequal = editedEntity != null;

            if (isAequal)
            {
                // Compares all six exposed fields, including Note, which Update neither checks nor
                // changes.
                isAequal = editedEntity.Color == this.Color && editedEntity.CalendarId == this.CalendarId && editedEntity.Duration == this.Duration && editedEntity.Id == this.Id && editedEntity.Label == this.Label && editedEntity.Note == this.Note;
            }

            return isAequal;
        }

        public void Update(string label, int duration, AppointmentFace color, Guid calendarId)
        {
            // Only a real change to label, duration, color or calendar rewrites the fields and
            // gives the activity a fresh Id. Calling it with the current values leaves Id
            // untouched, and String.Equals treats two null labels as equal.
            if (!String.Equals(this.Label, label) || this.Duration != duration || this.Color != color || this.CalendarId != calendarId)
            {
                this.inner.Color = color;
                this.inner.Label = label;
                this.inner.Duration = duration;
                this.inner.Id = Guid.NewGuid();
                this.inner.CalendarId = calendarId;
            }
        }
    }
}
