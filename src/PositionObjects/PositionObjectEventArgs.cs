/*
 * Carries one position object's fields as event data, so a position can pass through a .NET event
 * and still be read through the same IPositionObject members as PositionObject. The constructor
 * copies each argument into its property, and every property stays settable afterwards.
 */
using System;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.PositionObjects
{
    public class PositionObjectEventArgs : EventArgs, IPositionObject
    {
        public PositionObjectEventArgs(PositionObjectType? type, int? reusableIdentifier, uint? uniqueIdentifier, double? latitude, double? longitude, double? absoluteDepth, double? range, double? bearing, 
            double? sinkRate, double? course, double? speed, string comments, bool? isObjectHighlighted, SaAlarmState alarmState)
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

            // Unlike PositionObject, this constructor takes a bool?, so a null highlight state is
            // kept as null rather than becoming false.
            IsObjectHighlighted = isObjectHighlighted;

            AlarmState = alarmState;
        }

        public PositionObjectType? Type { get; set; }

        public int? ReusableIdentifier { get; set; }

        public uint? UniqueIdentifier { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public double? AbsoluteDepth { get; set; }

        public double? Range { get; set; }

        public double? Bearing { get; set; }

        public double? SinkRate { get; set; }

        public double? Course { get; set; }

        public double? Speed { get; set; }

        public string Comments { get; set; }

        public Nullable<bool> IsObjectHighlighted { get; set; }

        public SaAlarmState AlarmState { get; set; }

        /// <summary>
        /// Time is not a constructor argument, so it stays null until a caller sets it.
        /// </summary>
        public Nullable<Int64> Time { get; set; }
    }
}
