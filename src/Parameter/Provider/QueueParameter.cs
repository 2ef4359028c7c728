using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Template class that provides value change notification, element count and specific typed queue element setting functionality.
    /// </summary>
    public class QueueParameter<T> : ParameterBase, IEnumerable
    {
        /// <summary>
        /// Event that clients can register handlers on to get notifications about value changes
        /// </summary>
        public event ParameterValueChangedEventHandler<QueueParameter<T>, Queue<T>> ParameterValueChanged;

        // The parameter value object - a queue with elements of type T
        protected readonly Queue<T> parameterValue = new Queue<T>();

        // Defines the 0 equvivalent value for T
        protected readonly T zeroVal;

        /// <summary>
        /// Called only when the array and the queue have the same length; element i of the array is
        /// compared with the i-th element in dequeue order.
        /// </summary>
        internal readonly Func<T[], Queue<T>, bool> IsValueEqual;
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
        internal QueueParameter(VarEnum elementType, T zero, Converter<string, T> elementConverter, Func<T[], Queue<T>, bool> isValueEqual)
        {
            ElementConverter = elementConverter;
            IsValueEqual = isValueEqual;
            zeroVal = zero;

            // The stored type is the element type combined with the array flag.
            parameterType = elementType | VarEnum.VT_ARRAY;

            // ElementCount follows every change of the count.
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
            // doInit runs before Set so that the name is available during the first notification.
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

        public T[] Set(T[] val)
        {
            return this.HandleValueUpdate(val, false);
        }

        public T[] Set(object val)
        {
            // A QueueParameter<T> of any subclass is copied.
            if (val.GetType() == typeof(T[]))
            {
                Set((T[])val);
            }
            else if (val is QueueParameter<T>)
            {
                // GetValue returns a fresh T[] snapshot in dequeue order.
                Set(((QueueParameter<T>)val).GetValue());
            }

            else
            {
                MsgLog.LogDebugMessage("Unexpected data type, " + name);
            }

            return parameterValue.ToArray();
        }

        public T[] Update(T[] val)
        {
            // Always notifies, even when the new value equals the current one.
            return this.HandleValueUpdate(val, true);
        }

        public void TimedUpdate(T[] val, UInt64 time)
        {
            // The timestamp is stored before Update so that handlers see the new time.
            timeStamp = time;
            Update(val);
        }

        /// <summary>
        /// Append an element to the queue
        /// </summary>
        /// <param name="newValue"> The new value </param>
        public void Enqueue(T newValue)
        {
            parameterValue.Enqueue(newValue);
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        /// <summary>
        /// Apend a list of elements to the queue
        /// </summary>
        /// <param name="newValues"> The new values </param>
        public void EnqueueRange(T[] newValues)
        {
            // All elements are enqueued first and a single notification follows.
            foreach (var value in newValues)
            {
                parameterValue.Enqueue(value);
            }
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        public T Dequeue()
        {
            // Throws InvalidOperationException on an empty queue, before any notification.
            var val = parameterValue.Dequeue();
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
            return val;
        }

        public void RemoveAll()
        {
            parameterValue.Clear();
            UpdateAttribute("ElementCount", parameterValue.Count);
            NotifyClients();
        }

        public int Count
        {
            get { return parameterValue.Count; }
        }

        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
            {
                // Subscribers receive the live queue rather than a copy.
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<Queue<T>>(parameterValue, name));
            }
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

            QueueParameter<T> param = (QueueParameter<T>)obj;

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

        #endregion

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

            // Every comma starts a new element; empty pieces reach the converter unchanged.
            var tupelElements = val.Split(new char[] {','});
            var tupelArray = new T[tupelElements.Length];

            foreach (var element in tupelElements)
            {
                try
                {
                    // One bad element aborts the parse and leaves the queue untouched.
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
            // The first array element ends up at the head of the queue.
            if (IsLengthDifferent(val.Length))
            {
                this.parameterValue.Clear();
                foreach (var value in val)
                {
                    parameterValue.Enqueue(value);
                }

                // ElementCount follows a length change also while notifications are disabled.
                UpdateAttribute("ElementCount", parameterValue.Count);
                if (clientNotificationsEnabled)
                {
                    NotifyClients();
                }
            }
            else if (forceUpdateNotification || !IsValueEqual(val, parameterValue)) // This function inherently assumes that n-th element of val & the n-th dequed value corresponds to the same enqueue value
            {
                this.parameterValue.Clear();
                foreach (var value in val)
                {
                    parameterValue.Enqueue(value);
                }
                NotifyClients();
            }

            return this.parameterValue.ToArray(); // Has to be generic but is not optimal w.r.t performance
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
                base.NotifyValueChanged(parameterValue.ToArray()); // Has to be generic but is not optimal w.r.t performance
            }
        }
    }
}
