namespace cz.valvivex.com.EBooking
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines a spacing in the day - where where is which part of the day defined
    /// </summary>
    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class DaySegmentDef
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DaySegmentDef"/> class.
        /// </summary>
        public DaySegmentDef()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DaySegmentDef"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="userActivityGroup">The user activity group.</param>
        /// <param name="type">The type.</param>
        /// <param name="color">The color.</param>
        public DaySegmentDef(Guid id, TimeSpan startTime, TimeSpan endTime, ActivityGroup userActivityGroup, TimeSegmentType type, AppointmentFace color)
            : this(id, startTime, endTime, type, color)
        {
            this.PrimaryActivityGroup = userActivityGroup;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DaySegmentDef"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="type">The type.</param>
        /// <param name="color">The color.</param>
        public DaySegmentDef(Guid id, TimeSpan startTime, TimeSpan endTime, TimeSegmentType type, AppointmentFace color)
        {
            this.ID = id;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Type = type;
            this.Color = color;
        }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        [DataMember]
        public AppointmentFace Color { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>
        /// The end time.
        /// </value>
        [DataMember]
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [DataMember]
        public Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the primary activity group.
        /// </summary>
        /// <value>
        /// The primary activity group.
        /// </value>
        [DataMember]
        public ActivityGroup PrimaryActivityGroup { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        [DataMember]
        public TimeSpan StartTime { get; set; }

        /// <summary>
        /// Gets or sets the templated activity groups.
        /// </summary>
        /// <value>
        /// The templated activity groups.
        /// </value>
        [DataMember]
        public ActivityGroup[] TemplatedActivityGroups { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember]
        public TimeSegmentType Type { get; set; }

        /// <summary>
        /// Gets the table description.
        /// </summary>
        /// <returns></returns>
        public static string[] GetTableDescription()
        {
            return new string[]
            {
                // ID for day_segment_def table
                "id",

                // FK ~ day_def
                "day_def_id",

                // FK ~ global activity group
                "global_activity_group_id",
                
                // Interval used
                "start_time",

                // Interval used
                "end_time",

                // Color of given interval
                "color",

                // Type of the segment
                "type"
            };
        }

        /// <summary>
        /// Clones current instance
        /// </summary>
        /// <param name="emptyGuid">if set to <c>true</c> [empty unique identifier].</param>
        /// <returns></returns>
        public DaySegmentDef Copy(bool emptyGuid)
        {
            return new DaySegmentDef(emptyGuid ? Guid.Empty : this.ID, this.StartTime, this.EndTime, this.PrimaryActivityGroup == null ? null : this.PrimaryActivityGroup.Copy(emptyGuid), this.Type, this.Color);
        }
    }
}
