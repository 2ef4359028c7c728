using System;
using System.Linq;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class StringParameter : ParameterBase, IStringParameter
    {       
        string parameterValue;
        public event ParameterValueChangedEventHandler<StringParameter, string> ParameterValueChanged;

        public StringParameter()
            : base()
        {
            // Starting from an empty string means a first Set with any other value, including
            // null, counts as a change and notifies.
            parameterValue = "";
            this.parameterType = System.Runtime.InteropServices.VarEnum.VT_BSTR;
        }

        /// <summary>
        /// Initialize a parameter object instance.
        /// </summary>
        /// <param name="name">Name of the parameter to initialize</param>
        /// <param name="description">Description of the parameter to initialize</param>
        /// <param name="initialValue">Initial value</param>
        /// <returns>Initialized ParameterBase object</returns>
        public ParameterBase Initialize(string name, string description, string initialValue)
        {
            this.doInit(name, description);
            // The initial value passes through Set, so subscribers hear of it only if it differs
            // from the current value.
            this.Set(initialValue);
            return this;
        }

        /// <summary>
        /// Sets the value of the parameter but keeps the old timestamp.
        /// </summary>
        /// <param name="val">Value the parameter is to be set to</param>
        public string Set(string val)
        {
            // Subscribers are notified only when the text actually differs, using ordinal string
            // equality. Repeating the same value is silent.
            if (val != this.parameterValue)
            {
                this.parameterValue = val;
                NotifyValueChanged(this.parameterValue);
            }
            return parameterValue;
        }

        /// <summary>
        /// Sets the value of the parameter but has no meaning for this instance...
        /// </summary>
        /// <param name="val">Value the parameter is to be set to</param>
        public string Set(object val)
        {
            return this.parameterValue;
        }

        /// <summary>
        /// Sets the value of the parameter and notifies subscribers, even if the value is unchanged.
        /// </summary>
        /// <param name="val">Value the parameter is to be updated to</param>
        public string Update(string val)
        {
            // There is no comparison here, so subscribers are notified even when the value is
            // unchanged.
            this.parameterValue = val;
            NotifyValueChanged(this.parameterValue);
            return parameterValue;
        }

        /// <summary>
        /// Sets the value and the timestamp of the parameter.
        /// </summary>
        /// <param name="val">Value the parameter is to be updated to</param>
        /// <param name="time">Value of the new timestamp for the parameter</param>
        public void TimedUpdate(string val, ulong time)
        {
            // The timestamp is assigned before Update, so it is already current when the change
            // notification runs.
            this.timeStamp = time;
            this.Update(val);
        }

        /// <summary>
        /// Gets the value of the parameter. Has same meaning as .Value getter.
        /// </summary>
        /// <returns>The value of the parameter</returns>
        public override object GetValue()
        {
            return this.parameterValue;
        }

        /// <summary>
        /// One for all notifying method.
        /// </summary>
        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<string>(this.parameterValue, this.name));
        }

        protected override void CopyTo(out object val)
        {
            val = this.parameterValue;
        }

        /// <summary>
        /// Result stays 0 on success. It is -8 when val is not a string, and -1 for any other
        /// exception, such as one thrown by a subscriber during Set. A null val casts to a null
        /// string without error.
        /// </summary>
        protected override void CopyFrom(object val, out int result, out string additionalInfo)
        {
            result = 0;
            additionalInfo = "";
            try
            {
                this.Set((string)val);
            }
            catch (System.InvalidCastException e)
            {
                result = -8;
                additionalInfo = e.Message; 
            }
            catch (Exception e)
            {
                result = -1;
                additionalInfo = e.Message;
            }
        }

        #region String operators
        /// <summary>
        /// Converter from this type to string 
        /// </summary>
        /// <param name="p">This type</param>
        public static implicit operator string(StringParameter p)
        {
            return p.parameterValue;
        }
        /// <summary>
        /// Equality operator 
        /// </summary>
        public static bool operator ==(StringParameter p, string i)
        {
            // A null parameter compares equal only to a null string.
            if (object.ReferenceEquals(p, null))
            {
                if (i == null)
                    return true;
                return false;
            }
            return p.parameterValue == i;
        }
        /// <summary>
        /// Not equality operator 
        /// </summary>
        public static bool operator !=(StringParameter p, string i)
        {
            return !(p == i);
        }
        /// <summary>
        /// Equals override from object 
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (GetType() != obj.GetType())
                return false;
            StringParameter p = (StringParameter)obj;
            if (String.Equals(this.parameterValue, p.parameterValue) == false)
                return false;
            if (this.name.Equals(p.name) == false)
                return false;
            if (this.parameterType.Equals(p.parameterType) == false)
                return false;
            return true;
        }
        /// <summary>
        /// The hash uses only the value. Objects that Equals treats as equal share a value, so they
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.parameterValue == null ? 0 : this.parameterValue.GetHashCode();
        }

        public override string ToString()
        {
            return this.parameterValue ?? "";
        }
        public string Value
        {
            get
            {
                return this.parameterValue;
            }
            set
            {
                // Assigning Value goes through Set, so it notifies only on change and leaves the
                // timestamp untouched.
                this.Set(value);
            }
        }
        #endregion

    }
}
