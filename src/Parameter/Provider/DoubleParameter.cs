using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Windows;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// DoubleParameter implementattion that may be used instead of the ParameterProxy to get possible better performance on the managed side.
    /// </summary>
    public class DoubleParameter : ParameterBase
    {
        double parameterValue;
        double minValue;
        double maxValue;
        double defaultValue;

        /// <summary>
        /// ParameterValueChanged event
        /// </summary>
        public event ParameterValueChangedEventHandler<DoubleParameter, double> ParameterValueChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public DoubleParameter()
            : base()
        {
            parameterValue = 0.0;
            // VT_R8 is the COM variant tag for an 8-byte real. Equals compares this tag as well as
            // the value and name.
            parameterType = VarEnum.VT_R8;
        }

        /// <summary>
        /// Initilaize must be called before this object is used.
        /// </summary>
        /// <param name="name">parameter name that will be visible at the parameter tree</param>
        /// <param name="description">descripeion of the parameter that will be visible at the parameter tree</param>
        /// <param name="initialValue">initial value of the parameter, minimum and maximum allowed values will not have any limits</param>
        /// <returns>The initialized object</returns>
        public ParameterBase Initialize(string name, string description, double initialValue)
        {
            // The range has to be in place before Set runs, because Set checks against minValue
            // and maxValue. Until valInit assigns them, both are 0.
            doInit(name, description);
            // double.MinValue is the most negative finite double, so every finite value is
            // allowed. Infinities still fail the check, because double.PositiveInfinity >
            // double.MaxValue.
            valInit(double.MinValue, double.MaxValue, 0.0);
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
        public ParameterBase Initialize(string name, string description, double initialValue, double minValue, double maxValue, double defaultValue)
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
        public double Set(double val)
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
        /// An empty implementation that leaves the value unchanged.
        /// </summary>
        /// <returns>The current value</returns>
        public double Set(object val)
        {
            return parameterValue;
        }

        /// <summary>
        /// Sets the parameter value after checking it against min and max, and notifies about the value even if it is unchanged.
        /// </summary>
        /// <param name="val">The new value</param>
        /// <returns>The new value</returns>
        public double Update(double val)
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
        /// Sets the time stamp and then updates the parameter value
        /// </summary>
        /// <param name="val">The new value</param>
        /// <param name="time">The new time stamp</param>
        public void TimedUpdate(double val, ulong time)
        {
            // The time stamp is assigned before the range check, so it is kept even when Update
            // throws.
            timeStamp = time;
            Update(val);
        }

        #region Overrides
        /// <summary>
        /// Get the value of the parameter.
        /// </summary>
        /// <returns>The parameter value.</returns>
        public override object GetValue()
        {
            return parameterValue;
        }

        /// <summary>
        /// Notify change event subscribers about a new value.
        /// </summary>
        protected override void NotifyEventSubscribers()
        {
            // With no subscribers the event is null and nothing is raised.
            if (ParameterValueChanged != null)
            {
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<double>(parameterValue, name));
            }
        }

        /// <summary>
        /// Copy the parameter to a double value.
        /// </summary>
        /// <param name="val">The double value to copy to.</param>
        protected override void CopyTo(out object val)
        {
            val = parameterValue;
        }

        /// <summary>
        /// Copy a new value to the parameter.
        /// </summary>
        /// <param name="val">The new value.</param>
        /// <param name="result">The result of the updating operation. 0 means the operation completed without errors.</param>
        /// <param name="additionalInfo">A possible explanation for non-zero results.</param>
        protected override void CopyFrom(Object val, out int result, out string additionalInfo)
        {
            // result stays 0 unless a catch below sets an error code.
            result = 0;
            additionalInfo = "";
            Type t = val.GetType();
            if (t == typeof(double))
            {
                // This call is outside any try, so an out-of-range double reaches the caller as
                // ArgumentOutOfRangeException rather than as result -9.
                Set((double)val);
            }
            else if (t == typeof(string))
            {
                // The specific catches must come before catch (Exception); the compiler rejects
                // the reverse order.
                try
                {
                    // Invariant culture makes '.' the decimal separator on any machine. A ',' is
                    // read as a group separator, so "1,5" parses as 15.
                    Set(double.Parse((string)val, CultureInfo.InvariantCulture));
                }
                catch (FormatException f)
                {
                    result = -2;
                    additionalInfo = f.Message;
                }
                catch (ArgumentOutOfRangeException o)
                {
                    // -9 is used only for range errors from Set on a value parsed from text.
                    result = -9;
                    additionalInfo = o.Message;
                }
                catch (Exception e)
                {
                    // -1 covers the remaining failures. On .NET Framework 4.0 these include the
                    // OverflowException for text beyond the double range.
                    result = -1;
                    additionalInfo = e.Message;
                }
            }
            else
            {
                try
                {
                    Set(Convert.ToDouble(val));
                }
                catch (InvalidCastException i)
                {
                    result = -8;
                    additionalInfo = i.Message;
                }
                catch (ArgumentOutOfRangeException o)
                {
                    // A converted value outside the range, e.g. an int 500 with MaxValue 100.
                    result = -9;
                    additionalInfo = o.Message;
                }
                catch (Exception e)
                {
                    result = -1;
                    additionalInfo = e.Message;
                }
            }
        }
        #endregion

        #region Operators
        /// <summary>
        /// Implicit cast operator to cast the parameter to a double value.
        /// </summary>
        /// <param name="p">The parameter object to cast.</param>
        /// <returns>The double value.</returns>
        public static implicit operator double(DoubleParameter p)
        {
            return p.parameterValue;
        }

        /// <summary>
        /// Operator to compare the parameter with a double value.
        /// </summary>
        /// <param name="p">The parameter object.</param>
        /// <param name="i">The double value to compare with.</param>
        /// <returns>true if the parameter has the same value; otherwise false.</returns>
        public static bool operator ==(DoubleParameter p, double i)
        {
            // Only (DoubleParameter, double) is overloaded, so == between two DoubleParameter
            // references is still reference equality. Double == treats NaN as unequal to itself,
            // unlike Equals.
            return (p.parameterValue == i);
        }

        /// <summary>
        /// Operator to compare the parameter with a double value.
        /// </summary>
        /// <param name="p">The parameter object.</param>
        /// <param name="i">The double value to compare with.</param>
        /// <returns>true if the parameter does not have the same value; otherwise false.</returns>
        public static bool operator !=(DoubleParameter p, double i)
        {
            return ((p == i) ? false : true);
        }

        /// <summary>
        /// Operator to add to a parameter.
        /// </summary>
        /// <param name="p">The parameter object.</param>
        /// <param name="d">The double value to add.</param>
        /// <returns>The result of the addition.</returns>
        public static double operator +(DoubleParameter p, double d)
        {
            // This returns a plain double and leaves p unchanged. If p holds 2.5, p + 1.0 gives
            // 3.5 and p still holds 2.5.
            return p.Value + d;
        }

        /// <summary>
        /// Operator to subtract from a parameter.
        /// </summary>
        /// <param name="p">The parameter object.</param>
        /// <param name="d">The double value to subract.</param>
        /// <returns>The result of the subtraction.</returns>
        public static double operator -(DoubleParameter p, double d)
        {
            return p.Value - d;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Compare two instances.
        /// </summary>
        /// <param name="obj">Another instance of a DoubleParameter object.</param>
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
            DoubleParameter p = (DoubleParameter)obj;
            // double.Equals treats NaN as equal to NaN. Minimum, maximum and default are not part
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
        /// Returns the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // This uses only the value, which Equals also requires to match, so equal instances
            // hash alike.
            return parameterValue.GetHashCode();
        }

        /// <summary>
        /// Returns the string representation of the object.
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
        public double Value
        {
            get { return parameterValue; }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the maximum allowed value
        /// </summary>
        public double MaxValue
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
        /// Gets or sets the minimum allowed value
        /// </summary>
        public double MinValue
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
        /// Gets ot sets the default value for this parameter
        /// </summary>
        public double DefaultValue
        {
            get { return defaultValue; }
            set
            {
                defaultValue = value;
                UpdateAttribute("Default", defaultValue);
            }
        }
        #endregion

        /// <summary>
        /// Initialize valid range
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="def">Default</param>
        void valInit(double min, double max, double def)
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
    }
}
