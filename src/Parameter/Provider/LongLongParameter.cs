/*
 * Holds a single ulong value that must lie inside a minimum and maximum range, published together
 * with a default as attributes. Set validates and notifies only when the value changes, Update
 * always validates and notifies, and TimedUpdate stamps the time before calling Update. CopyFrom
 * passes incoming values to Set and turns its exceptions into status codes. Implicit conversions
 * and == let an instance be used in place of its ulong value.
 */
using System;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using ParameterInterfaces2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class LongLongParameter : ParameterBase
    {
        private ulong parameterValue;
        private ulong minValue;
        private ulong maxValue;
        private ulong defaultValue;

        public event ParameterValueChangedEventHandler<LongLongParameter, ulong> ParameterValueChanged;

        public LongLongParameter()
            : base()
        {
            // minValue and maxValue are also 0 until an Initialize overload calls valInit, so
            // before that, Set with any nonzero value throws.
            parameterValue = 0;

            parameterType = VarEnum.VT_I8;
        }

        public ParameterBase Initialize(string name, string description, ulong initialValue)
        {
            doInit(name, description);

            // Uses the full ulong range, so any initialValue passes the range checks in Set.
            valInit(0, ulong.MaxValue, 0);

            Set(initialValue);

            return this;
        }

        public ParameterBase Initialize(string name,
                                        string description,
                                        ulong initialValue,
                                        ulong minValue,
                                        ulong maxValue,
                                        ulong defaultValue)
        {
            doInit(name, description);

            // The range must be set before Set, because Set checks a changed initialValue against
            // it.
            valInit(minValue, maxValue, defaultValue);

            Set(initialValue);

            return this;
        }

        public ulong Set(ulong val)
        {
            // An equal value returns early, without range checks or notification. Otherwise the
            // value must lie in minValue..maxValue inclusive. For example, with range 10..20,
            // Set(21) throws, while Set(20) stores and notifies.
            if (val != parameterValue)
            {
                if (val > maxValue)
                {
                    // CopyFrom turns this exception into status -9.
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

        public ulong Set(object val)
        {
            return parameterValue;
        }

        public ulong Update(ulong val)
        {
            // Unlike Set, this checks the range and notifies even when val equals the current
            // value.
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

        public void TimedUpdate(ulong val, ulong time)
        {
            // If Update throws for an out-of-range val, the new stamp has already been stored.
            timeStamp = time;

            Update(val);
        }

        public override object GetValue()
        {
            return parameterValue;
        }

        protected override void NotifyEventSubscribers()
        {
            if (this.ParameterValueChanged != null)
            {
                this.ParameterValueChanged(this, new ParameterValueChangedEventArgs<ulong>(parameterValue, name));
            }
        }

        protected override void CopyTo(out dynamic val)
        {
            val = parameterValue;
        }

        protected override void CopyFrom(dynamic val, out int result, out string additionalInfo)
        {
            // result stays 0 whenever Set returns normally, whether or not the value changed.
            result = 0;
            additionalInfo = "";

            try
            {
                // Any value not unboxable as ulong, including a string or a boxed int, gives
                // InvalidCastException and status -8; an out-of-range value gives -9.
                Set((ulong)val);
            }
            catch (InvalidCastException ice)
            {
                result = -8;
                additionalInfo = ice.Message;
            }
            catch (ArgumentOutOfRangeException o)
            {
                result = -9;
                additionalInfo = o.Message;
            }
            catch (Exception e)
            {
                result = -1;
                additionalInfo = e.Message;
            }
        }

        public static implicit operator ulong(LongLongParameter p)
        {
            return p.parameterValue;
        }

        public static implicit operator bool(LongLongParameter p)
        {
            // Zero converts to false and any other value to true, so the parameter can be tested
            // directly in a condition.
            return (p.parameterValue == 0) ? false : true;
        }

        public static Boolean operator ==(LongLongParameter p, ulong u)
        {
            // Compares the value only, while Equals also requires the same name.
            return p.parameterValue == u;
        }

        public static Boolean operator !=(LongLongParameter p, ulong u)
        {
            return !(p == u);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;

            if (GetType() != obj.GetType()) return false;

            LongLongParameter p = (LongLongParameter)obj;

            if (!parameterValue.Equals(p.parameterValue)) return false;

            if (!name.Equals(p.name)) return false;

            if (!parameterType.Equals(parameterType)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes only the value, which matches Equals because equal instances share it.
            return parameterValue.GetHashCode();
        }

        public override String ToString()
        {
            return parameterValue.ToString();
        }

        #region --- Properties ---

        public ulong Value
        {
            get { return parameterValue; }
            // Goes through Set, so assigning the current value does nothing and an out-of-range
            // value throws.
            set { Set(value); }
        }

        public ulong MaxValue
        {
            get { return maxValue; }
            set { maxValue = value;
            // Changes only the bound and its Maximum attribute. Later Set and Update calls check
            // against the new bound.
            UpdateAttribute("Maximum", maxValue);
            }
        }

        public ulong MinValue
        {
            get { return minValue; }
            // Later Set and Update calls check against the new lower bound.
            set { minValue = value; 
            UpdateAttribute("Minimum", minValue);
            }
        }

        public ulong DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; 
            UpdateAttribute("Default", defaultValue);
            }
        }

        #endregion --- Properties ---

        /// <summary>
        /// Creates the Minimum, Maximum and Default attributes that the property setters later
        /// refresh with UpdateAttribute. Both Initialize overloads call this after doInit and
        /// before Set.
        /// </summary>
        private void valInit(ulong min, ulong max, ulong def)
        {
            minValue = min;
            maxValue = max;
            defaultValue = def;

            AddAttribute("Minimum", minValue);
            AddAttribute("Maximum", maxValue);
            AddAttribute("Default", defaultValue);
        }
    }
}
