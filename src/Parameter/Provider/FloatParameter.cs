using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Windows;


namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// A managed float parameter that may be used instead of the ParameterProxy to get possible 
    /// better performance on the managed side.
    /// </summary>
    public class FloatParameter : ParameterBase
    {
        /// <summary>
        /// ParameterValueChangedEvent
        /// </summary>
        public event ParameterValueChangedEventHandler<FloatParameter, float> ParameterValueChanged;

        float parameterValue;
        float minValue;
        float maxValue;
        float defaultValue;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FloatParameter()
            : base()
        {
            parameterValue = 0.0f;
            // VT_R4 is the COM variant tag for a 4-byte real. Equals compares this tag as well as
            // the value and name.
            parameterType = VarEnum.VT_R4;
        }

        /// <summary>
        /// Initilaize must be called before this object is used.
        /// </summary>
        /// <param name="name">parameter name that will be visible at the parameter tree</param>
        /// <param name="description">descripeion of the parameter that will be visible at the parameter tree</param>
        /// <param name="initialValue">initial value of the parameter, minimum and maximum allowed values will not have any limits</param>
        /// <returns>The initialized object</returns>
        public ParameterBase Initialize(string name, string description, float initialValue)
        {
            // The range has to be in place before Set runs, because Set checks against minValue
            // and maxValue. Until valInit assigns them, both are 0.
            doInit(name, description);
            // float.MinValue is the most negative finite float, so every finite value is allowed.
            // Infinities still fail the check, because float.PositiveInfinity > float.MaxValue.
            valInit(float.MinValue, float.MaxValue, 0.0f);
            // The constructor left the value at 0, so an initialValue of 0 counts as unchanged and
            // is neither range-checked nor announced.
            Set(initialValue);
            return this;
        }

        /// <summary>
        /// Initilaize must be called before this object is used.
        /// </summary>
        /// <param name="name">Parameter name, max 63 characters. Must only consist of letters or underscore. First letter cannot be a digit.</param>
        /// <param name="description">Parameter description</param>
        /// <param name="initialValue">Initial value of the parameter</param>
        /// <param name="minValue">Minimum value that this parameter can be set to</param>
        /// <param name="maxValue">Maximum value that this parameter can be set to</param>
        /// <param name="defaultValue">Default value for this parameter</param>
        /// <returns>The initialized object</returns>
        public ParameterBase Initialize(string name, string description, float initialValue, float minValue, float maxValue, float defaultValue)
        {
            doInit(name, description);
            // The limits are stored as given. If minValue is greater than maxValue, every Set to a
            // value other than the current one throws.
            valInit(minValue, maxValue, defaultValue);
            Set(initialValue);
            return this;
        }


        /// <summary>
        /// Set the parameter to a new value. The new value will be checked against the allowable range of values.
		/// </summary>
		/// <param name="val">The new value of the parameter.</param>
        /// <exception cref="ArgumentOutOfRangeException">If the new value is outside the allowed range of values</exception>
		/// <returns>The new value of the parameter.</returns>
		public float Set(float val)
        {
            // An unchanged value skips both the range check and the notification. For example,
            // with value 5 and MaxValue later lowered to 3, Set(5) returns 5 without throwing. NaN
            // never equals itself and fails neither comparison, so it is stored and announced on
            // every call.
            if (val != parameterValue)
            {
                if (val > maxValue)
                {
                    throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, maxValue");
                }
                else if (val < minValue)
                {
                    throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, minValue");
                }
                parameterValue = val;
                NotifyValueChanged(parameterValue);
            }
            return parameterValue;
        }

        /// <summary>
        /// An empty implementation
        /// </summary>
        public float Set(object val)
        {
            return parameterValue;
        }

        /// <summary>
        /// Sets the value after checking it against min and max, and notifies about the value even if it is unchanged
        /// </summary>
        /// <param name="val">The new value of the parameter</param>
		/// <returns>The new value of the parameter</returns>
        public float Update(float val)
        {
            // Unlike Set, this checks the range even when the value is unchanged.
            if (val > maxValue)
            {
                throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, maxValue");
            }
            else if (val < minValue)
            {
                throw new ArgumentOutOfRangeException("val", val, "New value is outside the allowable range of values, minValue");
            }
            parameterValue = val;
            // This is raised on every call, so repeated equal values are each announced.
            NotifyValueChanged(parameterValue);
            return parameterValue;
        }

        /// <summary>
        /// Sets the time stamp and then updates the value of a timestamped parameter
        /// </summary>
        /// <param name="val">The new value</param>
        /// <param name="time">The new time</param>
        public void TimedUpdate(float val, ulong time)
        {
            // The time stamp is assigned before the range check, so it is kept even when Update
            // throws.
            timeStamp = time;
            Update(val);
        }

        #region Overrides

        /// <summary>
        /// Get parameter value.
        /// </summary>
        /// <returns>The parameter value.</returns>
        public override object GetValue()
        {
            return parameterValue;
        }

        /// <summary>
        /// Notify event subscribers about a new value.
        /// </summary>
        protected override void NotifyEventSubscribers()
        {
            // With no subscribers the event is null and nothing is raised.
            if (ParameterValueChanged != null)
            {
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<float>(parameterValue, name));
            }
        }

        /// <summary>
        /// Copy this parameter to a float variable.
        /// </summary>
        /// <param name="val">The float variable.</param>
        protected override void CopyTo(out object val)
        {
            val = parameterValue;
        }

        /// <summary>
        /// Updates this parameter with a new value.
        /// </summary>
        /// <param name="val">The new value.</param>
        /// <param name="result">The result of the updating operation. 0 means the operation completed without errors.</param>
        /// <param name="additionalInfo">A possible explanation for non-zero results.</param>
        protected override void CopyFrom(object val, out int result, out string additionalInfo)
        {
            // result is always left at 0 here. Parse, conversion and range errors leave this
            // method as exceptions.
            result = 0;
            additionalInfo = "";
            // val must not be null, since GetType is called on it. Only an exact float takes the
            // first branch; a boxed double or int goes through Convert.ToSingle.
            Type t = val.GetType();
            if (t == typeof(float))
            {
                Set((float)val);
            }
            else if (t == typeof(string))
            {
                // Invariant culture makes '.' the decimal separator on any machine. A ',' is read
                // as a group separator, so "1,5" parses as 15.
                Set(float.Parse((string)val, CultureInfo.InvariantCulture));
            }
            else
            {
                Set(Convert.ToSingle(val));
            }
        }
        #endregion

        #region Operators
        /// <summary>
        /// Cast operator for the implicit cast to a float.
        /// </summary>
        /// <param name="p">The parameter object.</param>
        /// <returns>The float value.</returns>
        public static implicit operator float(FloatParameter p)
        {
            return p.parameterValue;
        }

        /// <summary>
        /// Equal operator to compare the parameter with a float value.
        /// </summary>
        /// <param name="p">The parameter object.</param>
        /// <param name="i">The float value to compare with.</param>
        /// <returns>true if the parameter has the same value as the float; otherwise false.</returns>
        public static bool operator ==(FloatParameter p, float i)
        {
            // Only (FloatParameter, float) is overloaded, so == between two FloatParameter
            // references is still reference equality. Float == treats NaN as unequal to itself,
            // unlike Equals.
            return (p.parameterValue == i);
        }

        /// <summary>
        /// Not-equal operator to compare the parameter with a float value.
        /// </summary>
        /// <param name="p">The parameter object.</param>
        /// <param name="i">The float value to compare with.</param>
        /// <returns>true if the parameter does not the same value as the float; otherwise false.</returns>
        public static bool operator !=(FloatParameter p, float i)
        {
            return ((p == i) ? false : true);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Determines whether two instances are equal.
        /// </summary>
        /// <param name="obj">Another parameter instance.</param>
        /// <returns>true if the instances are equal; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            FloatParameter p = (FloatParameter)obj;
            // float.Equals treats NaN as equal to NaN. Minimum, maximum and default are not part
            // of equality.
            if (!parameterValue.Equals(p.parameterValue))
            {
                return false;
            }
            if (!name.Equals(p.name))
            {
                return false;
            }
            if (!parameterType.Equals(p.parameterType))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the hash value of this object.
        /// </summary>
        /// <returns>The hash value.</returns>
        public override int GetHashCode()
        {
            // This uses only the value, which Equals also requires to match, so equal instances
            // hash alike.
            return parameterValue.GetHashCode();
        }

        /// <summary>
        /// Gets a string representation of this object.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal separator, matching the parse in
            // CopyFrom.
            return parameterValue.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Own properties
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        /// <remarks>
        /// The new value is also checked agains minValue and maxValue
        /// </remarks>
        public float Value
        {
            get { return parameterValue; }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the maximum value allowed for this parameter
        /// </summary>
        public float MaxValue
        {
            get { return maxValue; }
            set
            {
                // The current value is not re-checked, so it may lie above the new maximum. Set of
                // that same value then passes, because unchanged values skip the check.
                maxValue = value;
                UpdateAttribute("Maximum", maxValue);
            }
        }

        /// <summary>
        /// Gets or sets the minimum value allowed  for this parameter
        /// </summary>
        public float MinValue
        {
            get { return minValue; }
            set
            {
                // As with MaxValue, the current value is not re-checked against the new minimum.
                minValue = value;
                UpdateAttribute("Minimum", minValue);
            }
        }

        /// <summary>
        /// Gets or sets the default value of this parameter
        /// </summary>
        public float DefaultValue
        {
            get { return defaultValue; }
            set
            {
                defaultValue = value;
                UpdateAttribute("Default", defaultValue);
            }
        }

        #endregion

        #region Help functions
        /// <summary>
        /// Initialize valid range
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="def">Default</param>
        void valInit(float min, float max, float def)
        {
            minValue = min;
            maxValue = max;
            defaultValue = def;
            // These attribute names must match the ones the property setters pass to
            // UpdateAttribute.
            AddAttribute("Minimum", minValue);
            AddAttribute("Maximum", maxValue);
            AddAttribute("Default", defaultValue);
        }

        #endregion

    }
}
