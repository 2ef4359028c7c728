/*
 * Keeps a display-side copy of a position object's data and raises PropertyChanged when some of
 * its values change. The constructor and Update merge an incoming IPositionObject field by field,
 * keeping the current value wherever the incoming one is null, so partial updates can be applied
 * again and again. Only Range, Bearing, Latitude, Longitude, AbsoluteDepth, Comments and
 * IsObjectHighlighted raise a notification, and only when their value actually differs. The other
 * properties store values without notifying. Id and CombinedId are rebuilt from Type and the two
 * identifiers on every read.
 */
using System;
using System.ComponentModel;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.PositionObjects
{
    public class ViewPositionObject : IViewPositionObject
    {
        public ViewPositionObject(IPositionObject positionObject)
        {
            // Selection is view-only state: Update never touches it, so it survives later merges.
            IsObjectSelected = false;
            // Every field starts null here, so this first merge simply copies whatever the source
            // provides.
            Update(positionObject);
        }

        public void Update(IPositionObject positionObject)
        {
            // The ?? keeps the previous value when the source leaves a field null. For example, a
            // source carrying only Range = 5 changes Range and leaves Latitude as it was. Time is
            // never set by Update.
            Type = positionObject.Type ?? Type;
            ReusableIdentifier = positionObject.ReusableIdentifier ?? ReusableIdentifier;
            // Unlike its neighbours, this field and AlarmState are assigned without ??, so a null
            // or default source value replaces the stored one.
            UniqueIdentifier = positionObject.UniqueIdentifier;
            Range = positionObject.Range ?? Range;
            SinkRate = positionObject.SinkRate ?? SinkRate;
            Bearing = positionObject.Bearing ?? Bearing;
            Course = positionObject.Course ?? Course;
            Speed = positionObject.Speed ?? Speed;
            Latitude = positionObject.Latitude ?? Latitude;
            Longitude = positionObject.Longitude ?? Longitude;
            AbsoluteDepth = positionObject.AbsoluteDepth ?? AbsoluteDepth;
            Comments = positionObject.Comments ?? Comments;
            IsObjectHighlighted = positionObject.IsObjectHighlighted ?? IsObjectHighlighted;
            AlarmState = positionObject.AlarmState;
        }

        private string GetTypeString()
        {
            // A null Type, and any enum value other than Target, falls through to "M".
            string result = "M";
            switch (Type)
            {
                case PositionObjectType.Manual:
                    result = "M";
                    break;
                case PositionObjectType.Target:
                    result = "T";
                    break;
            }

            return result;
        }
        public string CombinedId
        {
            // Target with ReusableIdentifier 7 and UniqueIdentifier 42 gives "T7 (42)". A null
            // identifier concatenates as an empty string, giving for example "T7 ()".
            get { return Id + " (" + UniqueIdentifier + ")"; }
        }

        public string Id
        {
            get { return GetTypeString() + ReusableIdentifier; }
        }

        public bool IsObjectSelected { get; set; }

        public PositionObjectType? Type { get; set; }
        public int? ReusableIdentifier { get; set; }
        public uint? UniqueIdentifier { get; set; }

        private double? _range;
        public double? Range
        {
            get
            {
                return _range;
            }
            set
            {
                // This is a lifted nullable comparison: two nulls count as equal, so no event
                // fires, while null versus a number does fire.
                if (_range == value)
                    return;

                _range = value;
                Notify("Range");
            }
        }

        private double? _bearing;
        public double? Bearing
        {
            get
            {
                return _bearing;
            }
            set
            {
                if (_bearing == value)
                    return;

                _bearing = value;
                Notify("Bearing");
            }
        }

        public double? SinkRate { get; set; }
        public double? Course { get; set; }
        public double? Speed { get; set; }

        private double? _latitude;
        public double? Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                if (_latitude == value)
                    return;

                _latitude = value;
                Notify("Latitude");
            }
        }

        private double? _longitude;
        public double? Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                if (_longitude == value)
                    return;

                _longitude = value;
                Notify("Longitude");
            }
        }

        private double? _absoluteDepth;
        public double? AbsoluteDepth
        {
            get
            {
                return _absoluteDepth;
            }
            set
            {
                if (_absoluteDepth == value)
                    return;

                _absoluteDepth = value;
                Notify("AbsoluteDepth");
            }
        }

        private string _comments;
        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                if (_comments == value)
                    return;

                _comments = value;
                Notify("Comments");
            }
        }

        private bool? _isObjectHighlighted;
        public bool? IsObjectHighlighted
        {
            get
            {
                return _isObjectHighlighted;
            }
            set
            {
                // A null assignment is ignored, so once set, the flag can switch between true and
                // false but never goes back to null.
                if (value == null)
                    return;
                if (_isObjectHighlighted == value)
                    return;

                _isObjectHighlighted = value;
                Notify("IsObjectHighlighted");
            }
        }

        public SaAlarmState AlarmState { get; set; }

        public long? Time { get; set; }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected void Notify(string propName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

    }
}
