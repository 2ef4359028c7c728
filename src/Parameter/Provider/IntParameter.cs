using System;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.Utility;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{

    public class IntParameter : ParameterBase
    {
        #region private parameters
        private   int parameterValue;
        private   int minValue;
        private   int maxValue;
        private   int defaultValue;
        #endregion

        #region event for value changes
        /// <summary>
        /// Handlers receive the new value and the parameter name.
        /// </summary>
        public event ParameterValueChangedEventHandler<IntParameter,int> ParameterValueChanged;
        #endregion

        #region Constructor, Initializer

        public IntParameter()
        {
            parameterValue = 0;
            parameterType = System.Runtime.InteropServices.VarEnum.VT_I4;
        }

        public IntParameter(string name, string description, int initialValue) : this()
        {
            Initialize(name, description, initialValue);
        }

        /*
         * Initialize the parameter without min/max/defval constraints.
         */ 
        public ParameterBase Initialize(string name, string description, int initialValue)
        {
            doInit(name, description);
            // If min/max/defval constraints are not present we set them to the max parameter range.
            valInit(Int32.MinValue, Int32.MaxValue, 0);
            // valInit must run first because Set checks against the stored limits; on a fresh
            // instance min and max are both still 0, so any nonzero initial value would throw.
            this.Set(initialValue);
            return this;
        }

        /*
         * Initialize the parameter, with min/max/defval constraints.
         */
        public ParameterBase Initialize(string name, string description, int initialValue, int minValue, int maxValue, int defaultValue)
        {
            doInit(name, description);
            valInit(minValue, maxValue, defaultValue);
            this.Set(initialValue);
            return this;
        }

        #endregion

        #region interface to parameter class

        /*
         * Sets the parameters value to val.
         * This method validates that the value is within the range of allowed values (minValue, maxValue).
         * A ArgumentOutOfRangeException.exception is thrown if val is outside.
         * This to make sure that the set value is consistent with the constraints.
         * The parameter class stores the new value and notifies all listeners/subscribers of the parameter of the change.
         * The current value of the parameter is returned.
         */
        public int Set(int val) 
        {
            // Setting the current value does nothing: neither the range check nor the notification
            // runs, so an initial value of 0 right after construction raises no event.
            if (val != parameterValue)
            {
                if (val > maxValue)
                {
                    throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, maxValue");
                }
                if (val < minValue)
                {
                    throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, minValue");
                }
                parameterValue = val;
                NotifyValueChanged(parameterValue);
            }
            return parameterValue;
        }

        /*
         * Overload taking an object; returns the current value without changing it.
         */
        public int Set(object val)
        {
            return parameterValue;
        }
        
        
        /*
         * Update the parameter and notify subscribers, also when the value is unchanged.
         */ 
        public int Update(int val)
        {
            // Unlike Set, this always checks the range and notifies, even when val equals the
            // current value.
            if (val > maxValue)
            {
                throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, maxValue");
            }
            if (val < minValue)
            {
                throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, minValue");
            }
            parameterValue = val;
            NotifyValueChanged(parameterValue);
            return parameterValue;
        }

        /*
         * Update parameter value with given time.
         */
        public void TimedUpdate(int val, UInt64 time)
        {
            // The timestamp is assigned before Update, so it has already changed if Update throws
            // for an out-of-range value.
            timeStamp = time;
            Update(val);
        }
        #endregion

        #region Implementation of various base class virtual methods

        // Get the value of the parameter.
        public override object GetValue() { return parameterValue; }

        /// <summary>
        /// This method notifies all subscribers at delegate registration time
        /// by delegating the notify method to the delegate itself and thus
        /// avoiding any implicit knowledge about the event handler signature 
        /// in the parameter baseclass.
        /// The event handler is a wrapper creating a event argument from the local parameter value.
        /// </summary>
        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
            {
                ParameterValueChanged(this,
                  new ParameterValueChangedEventArgs<int>(this.parameterValue, this.name));
            }
        }

        // To perform a copyfrom operation on argument wrapped in a EventArg<object>
        protected override void CopyTo(out object val)
        {
            val = parameterValue;
        }

        /// <summary>
        /// result is 0 on success, -8 for a failed cast, -9 for a value outside the limits and -1
        /// for anything else; additionalInfo carries the exception message.
        /// </summary>
        protected override void CopyFrom(object val, out int result, out string additionalInfo)
        {
            result = 0;
            additionalInfo = "";
            try
            {
                // A null val throws here and is reported as -1. Strings go through int.Parse, so
                // "abc" gives a FormatException and -1. Other objects go through Convert.ToInt32,
                // which rounds to even, so 2.5 becomes 2 and 3.5 becomes 4.
                if (val.GetType() == typeof(string))
                    this.Set(int.Parse((string)val));
                else
                    this.Set(Convert.ToInt32(val));
            }
            catch (InvalidCastException e)
            {
                result = -8; // Invalid cast
                additionalInfo = e.Message;
            }
            catch (ArgumentOutOfRangeException e)
            {
                result = -9; // Argugumen outside range
                additionalInfo = e.Message;
            }
            catch (Exception e)
            {
                result = -1; // Unspecified error
                additionalInfo = e.Message;
            }
        }
        #endregion

        #region Operator Overloads
        // implicit cast overloading to int
        public static implicit operator int(IntParameter p)
        {
            return p.parameterValue;
        }

        // implicit cast overloading to bool (handles translation for us)
        public static implicit operator bool(IntParameter p)
        {
            // Any nonzero value, negative ones included, converts to true.
            return (p.parameterValue != 0);
        }

        // implicit comparison to int overlading for ==
        public static bool operator ==(IntParameter p, int i)
        {
            // p must not be null, since its field is read directly.
            return (p.parameterValue == i);
        }

        // implicit comparison to int overlading for !=
        public static bool operator !=(IntParameter p, int i)
        {
            return !(p == i);
        }
        #endregion

        #region Overridden Methods from object class

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            IntParameter p = (IntParameter)obj;
            if (!this.parameterValue.Equals(p.parameterValue))
                return false;
            // name is compared through its own Equals, so this instance's name must not be null
            // here.
            if (!this.name.Equals(p.name))
                return false;
            if (!this.parameterType.Equals(p.parameterType))
                return false;
            return true;        
        }
      
        // Overriden function to provide a hash code (a 32bit fingerprint of a value) for the parameter. The applied algorithm builds on the value of the parameter.
        public override int GetHashCode()
        {
            // Only the value is hashed; objects that are equal under Equals share a value, so
            // their hashes agree.
            return parameterValue.GetHashCode();
        }
        // Overridden method to return a string representation of the value of the parameter.
        public override string ToString()
        {
            return parameterValue.ToString();
        }

        #endregion

        #region accessors
        public int Value
        {
            get
            {
                return parameterValue;
            }
            set
            {
                // This goes through Set, so an out-of-range value throws and an unchanged value
                // raises no event.
                Set(value);
            }
        }

        public int MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                // Changing a limit does not recheck the current value or compare min against max;
                // only later Set and Update calls apply it.
                maxValue = value;
                UpdateAttribute("Maximum", maxValue);
            }
        }

        public int MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                UpdateAttribute("Minimum", minValue);
            }
        }

        public int DefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                defaultValue = value;
                UpdateAttribute("Default", defaultValue);
            }
        }


        #endregion

        /*
         * Internal auxilary methods
         */
        private void valInit(int min, int max, int def)
        {
            minValue = min;
            maxValue = max;
            defaultValue = def;
            // The limits are published under "Minimum", "Maximum" and "Default"; the property
            // setters update these same attribute names.
            AddAttribute("Minimum", minValue);
            AddAttribute("Maximum", maxValue);
            AddAttribute("Default", defaultValue);
        }
    }
}
