using System;
using System.Linq;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.PositionObjects
{
    public class PositionObject : IPositionObject
    {
        #region IPositionObject Members

        /// <summary>
        /// Position-only shortcut. Identifiers and motion stay null, highlighting is off, and the
        /// alarm state is Attention.
        /// </summary>
        public PositionObject(PositionObjectType? type, double? latitude, double? longitude, double? absoluteDepth) :
            this(type, null, null, latitude, longitude, absoluteDepth, null, null, null, null, null, null, false, SaAlarmState.Attention)
        {
        }

        /// <summary>
        /// Note that the default alarm state is Attention, not NoAlarm. Objects built without an
        /// explicit state are saved with alarmstate='1'.
        /// </summary>
        public PositionObject(PositionObjectType? type, int? reusableIdentifier = null, uint? uniqueIdentifier = null, double? latitude = null, double? longitude = null, double? absoluteDepth = null, 
            double? range = null, double? bearing = null, double? sinkRate = null, double? course = null, double? speed = null, string comments = null, bool isObjectHighligthed = false, SaAlarmState alarmState = SaAlarmState.Attention)
        {
            Type = type;

            ReusableIdentifier = reusableIdentifier;

            UniqueIdentifier = uniqueIdentifier;
            
            Latitude = latitude;
            
            Longitude = longitude;
            
            AbsoluteDepth = absoluteDepth;

            Range = range;

            Bearing = bearing;

            SinkRate = sinkRate;

            Course = course;

            Speed = speed;

            Comments = comments;

            IsObjectHighlighted = isObjectHighligthed;

            AlarmState = alarmState;
        }

        /// <summary>
        /// The type of the object.
        /// </summary>
        public PositionObjectType? Type { get; set; }

        /// <summary>
        /// Une id that will be used by several target, e.g. in a track, and only be unique within the track.
        /// </summary>
        public int? ReusableIdentifier { get; set; }

        /// <summary>
        /// A unique id that will bi used only once.
        /// </summary>
        public uint? UniqueIdentifier { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        /// <summary>
        /// Absolute depth in meters from surface and down.
        /// </summary>
        public double? AbsoluteDepth { get; set; }

        public double? Range { get; set; }

        public double? Bearing { get; set; }

        public double? SinkRate { get; set; }

        public double? Course { get; set; }

        public double? Speed { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Time is not set by either constructor and is not written by MakePositionObjectXml, so it
        /// does not survive a save and retrieve.
        /// </summary>
        public Nullable<Int64> Time { get; set; }

        public Nullable<bool> IsObjectHighlighted { get; set; }

        public SaAlarmState AlarmState { get; set; }

        #endregion
    }
}
