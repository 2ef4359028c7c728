using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Template class that provides value change notification, element count and specific typed list element setting functionality.
    /// </summary>
    public class ListParameter<T> : ParameterBase, IEnumerable
    {
        /// <summary>
        /// Event that clients can register handlers on to get notifications about value changes
        /// </summary>
        public event ParameterValueChangedEventHandler<ListParameter<T>, List<T>> ParameterValueChanged;

        // The parameter value object - a list with elements of type T
        protected readonly List<T> parameterValue = new List<T>();

        // Defines the 0 equvivalent value for T
        protected readonly T zeroVal;

        /// <summary>
        /// Called only when the incoming array and the current list have the same length, so an
        /// implementation may index both sides up to the array's length.
        /// </summary>
        internal readonly Func<T[], List<T>, bool> IsValueEqual;
        internal readonly Converter<string, T> ElementConverter;

        /// <summary>
        /// Parse has this exact signature.
        /// </summary>
        internal delegate T[] Parser(string val, out int result, out string additionalInfo);

        internal bool clientNotificationsEnabled = true;

        /// <summary>
        /// Constructor for parameter.
        /// It is intended that classes are derived from this
        /// class and these derived classes are used as parameters. 
        /// </summary>
        internal ListParameter(VarEnum elementType, T zero, Converter<string, T> elementConverter, Func<T[], List<T>, bool> isValueEqual)
        {
            ElementConverter = elementConverter;
            IsValueEqual = isValueEqual;
            zeroVal = zero;

            // The stored type is the element type combined with the array flag, e.g. VT_I4 |
            // VT_ARRAY for int elements.
            parameterType = elementType | VarEnum.VT_ARRAY;

            // ElementCount starts at 0 and follows every change of the count.
            AddAttribute("ElementCount", 0);
        }

        /// <summary>
        /// Init parameter objecvt
        /// </summary>
        /// <param name="name"> Parameter name </param>
        /// <param name="description"> Parameter description </param>
        /// <param name="initialValue"> Parameter initial value </param>
        public ParameterBase Initialize(string name, string description, T[] initialValue)
        {
            // doInit runs before Set so that the name is in place for any log message or
            // notification that Set triggers.
            this.doInit(name, description);
            this.Set(initialValue);
            return this;
        }

        public void NotifyChanged()
        {
            NotifyClients();
        }

        public bool ClientNotificationsEnabled
        {
            get
            {
                return clientNotificationsEnabled;
            }
            set
            {
                clientNotificationsEnabled = value;
            }
        }

        /// <summary>
        /// Notifies only when the length or at least one element differs from the current value.
        /// </summary>
        public T[] Set(T[] val)
        {
            return this.HandleValueUpdate(val, false);
        }

        public T[] Set(object val)
        {
            // A ListParameter<T> of any subclass is copied.
            if (val.GetType() == typeof(T[]))
            {
                Set((T[])val);
            }
            else if (val is ListParameter<T>)
            {
                Set(((ListParameter<T>)val).GetValue());
            }

            else
            {
                MsgLog.LogDebugMessage("Unexpected data type, " + name);
            }

            // Returns a fresh copy, so changes to the returned array never reach the stored list.
            return parameterValue.ToArray();
        }

        /// <summary>
        /// Always notifies, even when the new value equals the current one.
        /// </summary>
        public T[] Update(T[] val)
        {
            return this.HandleValueUpdate(val, true);
        }

        public void TimedUpdate(T[] val, UInt64 time)
        {
            // The timestamp is stored before Update so that handlers notified by Update see the
            // new time.
            timeStamp = time;
            Update(val);
        }

        /// <summary>
        /// Append an element to the list
        /// </summary>
        /// <param name="newValue"> The new value </param>
        public void Add(T newValue)
        {
            parameterValue.Add(newValue);
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        /// <summary>
        /// Apend a list of elements to the list
        /// </summary>
        /// <param name="newValues"> The new values </param>
        public void AddRange(T[] newValues)
        {
            parameterValue.AddRange(newValues);
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside the list, before any
        /// notification.
        /// </summary>
        public void RemoveAt(int index)
        {
            parameterValue.RemoveAt(index);
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        public void RemoveAll()
        {
            parameterValue.Clear();
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        public override object GetValue()
        {
            return parameterValue.ToArray(); 
        }

        #region implementation of abstract parameter members

        /// <summary>
        /// Check two parameter objects for equality
        /// </summary>
        /// <param name="obj"> The object to compare with </param>
        /// <returns> True if the two objects have identical values, else false </returns>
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

            ListParameter<T> param = (ListParameter<T>)obj;

            // Compares the elements in order.
            if (!StructuralComparisons.StructuralEqualityComparer.Equals(this.parameterValue.ToArray(), param.parameterValue.ToArray()))
            {
                return false;
            }

            if (!String.Equals(this.name, param.name))
            {
                return false;
            }

            if (!this.parameterType.Equals(param.parameterType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hash code of the parameter value
        /// </summary>
        /// <returns> The hash code </returns>
        public override int GetHashCode()
        {
            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(parameterValue.ToArray());
        }

        public override String ToString()
        {
            return parameterValue.ToString();
        }

        public IEnumerator GetEnumerator()
        {
            if (this.parameterValue == null)
            {
                return null;
            }
            return parameterValue.GetEnumerator();
        }

        /// <summary>
        /// Class indexer. Allow to get and set the parameter value at a given vector index.
        /// If the vector is not initillized, an error message will be logged.
        /// If the vector is not initillized, or the index is out of boundaries, the zero value will be returned.
        /// For set operations, no value will be set.
        /// </summary>
        /// <param name="index"> The vector index of the element being updated </param>
        /// <returns> In a get operation, the value of the given index </returns>
        public T this[int index]
        {
            get
            {
                if (this.parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + this.name);
                    // Out-of-range reads return the zero value given to the constructor instead of
                    // throwing; out-of-range writes are ignored.
                    return zeroVal;
                }

                if (0 <= index && parameterValue.Count > index )
                {
                    return parameterValue[index];
                }
                else
                {
                    return zeroVal;
                }
            }

            set
            {
                if (this.parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + this.name);
                    return;
                }

                if (0 <= index && parameterValue.Count > index)
                {
                    // Writes through the indexer change the list without notifying clients or
                    // updating ElementCount.
                    parameterValue[index] = value;
                }
            }
        }

        public int Length
        {
            get
            {
                if (this.parameterValue != null)
                {
                    return parameterValue.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public void Resize(int length)
        {
            // A resize to the current length keeps the existing values; any other length discards
            // them all.
            if (parameterValue != null && length == parameterValue.Count)
            {
                return;
            }

            parameterValue.Clear();
            // Capacity is set after Clear, because setting it below the current Count throws.
            parameterValue.Capacity = length;

            for (int i = 0; i < length; i++)
            {
                parameterValue.Add(zeroVal);
            }

            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        #endregion

        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
            {
                // Subscribers receive the live list rather than a copy, so their changes affect
                // the stored value.
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<List<T>>(parameterValue, name));
            }
        }

        protected override void CopyTo(out Object val)
        {
            val = parameterValue.ToArray();
        }

        /// <summary>
        /// Updates the value of the object. Parameter type check is done. Notification is sent to clients
        /// if the new value is different from the current one
        /// </summary>
        /// <param name="val"> Value. The parameter type of the parameter value should be consistent with the required type. </param>
        /// <param name="result"> Out parameter. Set to 0 if parameter value is ok, else -1 for general error, -2 for format error,
        /// -8 for unexpected data type </param>
        /// <param name="additionalInfo"> Out parameter. Additional information, like error description, if val is not ok </param>
        protected override void CopyFrom(Object val, out int result, out String additionalInfo)
        {
            result = 0;
            additionalInfo = string.Empty;

            // Arrays go straight to Set; strings are parsed as comma-separated elements; anything
            // else yields -8.
            if (val.GetType() == typeof(T[]))
            {
                Set((T[])val);
            }
            else if (val.GetType() == typeof(string))
            {
                var newValue = Parse((string)val, out result, out additionalInfo);

                // Parse has already set result and additionalInfo, so they are passed back
                // unchanged and the value is left as it was.
                if (newValue == null)  // Something has gone wrong. Return values has beene aet by the parser method
                {
                    return;
                }

                Set(newValue);
            }
            else
            {
                result = -8;
                additionalInfo = "Unexpected data type";
            }
        }

        private T[] Parse(string val, out int result, out string additionalInfo)
        {
            result = 0;
            additionalInfo = string.Empty;
            int i = 0;

            // Every comma starts a new element, so "1,,2" yields an empty element and "" yields
            // one empty element; both reach the converter as empty strings.
            var tupelElements = val.Split(new char[] {','});
            var tupelArray = new T[tupelElements.Length];

            foreach (var element in tupelElements)
            {
                try
                {
                    // One bad element aborts the whole parse, so the value is never partly
                    // updated.
                    tupelArray[i++] = ElementConverter(element);
                }
                catch (FormatException formatException)
                {
                    result = -2;
                    additionalInfo = formatException.Message;
                    return null;
                }
                catch (Exception exception)
                {
                    result = -1;
                    additionalInfo = exception.Message;
                    return null;
                }
            }
            return tupelArray;
        }

        private T[] HandleValueUpdate(T[] val, bool forceUpdateNotification)
        {
            // A length change always replaces the list; when the length matches, the list is
            // replaced only on a forced update or a value difference.
            if (IsLengthDifferent(val.Length))
            {
                this.parameterValue.Clear();
                this.parameterValue.AddRange(val);

                // ElementCount follows a length change also while notifications are disabled.
                UpdateAttribute("ElementCount", parameterValue.Count);
                if (clientNotificationsEnabled)
                {
                    NotifyClients();
                }
            }
            else if (forceUpdateNotification || !IsValueEqual(val, parameterValue))
            {
                this.parameterValue.Clear();
                this.parameterValue.AddRange(val);
                NotifyClients();
            }

            return this.parameterValue.ToArray();
        }

        private bool IsLengthDifferent(Int32 length)
        {
            if (this.parameterValue == null)
            {
                return true;
            }
            return !(this.parameterValue.Count == length);
        }

        private void NotifyClients()
        {
            if (this.clientNotificationsEnabled)
            {
                // Listeners get a snapshot array, taken at the moment of notification.
                base.NotifyValueChanged(parameterValue.ToArray());
            }
        }
    }
}
