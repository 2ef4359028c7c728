using System;
using System.Runtime.InteropServices;
using System.Collections;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Class that provides value change notification, element count and integer array element setting functionality.
    /// </summary>
    public class IntArrayParameter : ParameterBase, IEnumerable
    {
        /// <summary>
        /// Event that clients can register handlers on to get notifications about value changes
        /// </summary>
        public event ParameterValueChangedEventHandler<IntArrayParameter, int[]> ParameterValueChanged;

        // The parameter value object
        private int[] parameterValue;

        /// <summary>
        /// Constructor for parameter
        /// </summary>
        public IntArrayParameter()
        {
            parameterValue = null;
            // The element type is a 32-bit integer combined with the array flag.
            parameterType = VarEnum.VT_I4 | VarEnum.VT_ARRAY;
            AddAttribute("ElementCount", 0); // Initially no elements
        }

        public IntArrayParameter(string name, string description, int[] initialValue) : this()
        {
            Initialize(name, description, initialValue);
        }

        /// <summary>
        /// Init parameter objecvt
        /// </summary>
        /// <param name="name"> Parameter name </param>
        /// <param name="description"> Parameter description </param>
        /// <param name="initialValue"> Parameter initial value </param>
        public ParameterBase Initialize(string name, string description, int[] initialValue)
        {
            this.doInit(name, description);
            // The first Set always sees a length difference because the stored array starts out
            // null, so it allocates and notifies.
            this.Set(initialValue);
            return this;
        }

        public void NotifyChanged()
        {
            // Passes the stored array itself, not a copy.
            NotifyValueChanged(parameterValue);
        }

        public int[] Set(int[] val)
        {
            return this.HandleValueUpdate(val, false);
        }

        public int[] Set(object val)
        {
            if (val.GetType() == typeof (int[]))
            {
                Set((int[]) val);
            }
            else if (val.GetType() == typeof (IntArrayParameter))
            {
                Set(((IntArrayParameter) val).GetValue());
            }

            else
            {
                MsgLog.LogDebugMessage("Unexpected data type, " + name);
            }

            // Returns the stored array itself, so a caller's writes into it bypass change
            // notification.
            return parameterValue;
        }

        public int[] Update(int[] val)
        {
            return this.HandleValueUpdate(val, true);
        }

        public void TimedUpdate(int[] val, UInt64 time)
        {
            timeStamp = time;
            Update(val);
        }

        public override object GetValue()
        {
            return parameterValue;
        }

        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
            {
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<int[]>(parameterValue, name));
            }
        }

        protected override void CopyTo(out Object val)
        {
            // The caller receives the stored array itself, not a copy.
            val = parameterValue;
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
            additionalInfo = "";

            if (val.GetType() == typeof(int[]))
            {
                Set((int[])val);
            }

            else if (typeof(string) == val.GetType())
            {
                String[] tupleStrings;
                int i = 0;
                // Every comma starts a new element; an empty piece makes Int32.Parse throw a
                // FormatException, which maps to -2.
                tupleStrings = ((string)val).Split(new char[] { ',' });
                int[] intArray = new int[tupleStrings.Length];
                foreach (string str in tupleStrings)
                {
                    try
                    {
                        // Parsing follows the current culture, whereas the list and queue int
                        // types use the invariant culture.
                        intArray[i++] = Int32.Parse(str);
                    }
                    catch (FormatException ex)
                    {
                        result = -2;
                        additionalInfo = ex.Message;
                        return;
                    }
                    catch (Exception ex)
                    {
                        result = -1;
                        additionalInfo = ex.Message;
                        return;
                    }
                }
                Set(intArray);
            }

            else
            {
                result = -8;
                additionalInfo = "Unexpected data type";
            }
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

            IntArrayParameter param = (IntArrayParameter)obj;
            
            // Compares the elements; two unset values are equal.
            if (!StructuralComparisons.StructuralEqualityComparer.Equals(this.parameterValue, param.parameterValue))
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
            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(parameterValue);
        }

        public override String ToString()
        {
            return parameterValue == null ? "" : String.Join(",", parameterValue);
        }

        public IEnumerator GetEnumerator()
        {
            if (this.parameterValue != null)
            {
                return parameterValue.GetEnumerator();
            }
            else
            {
                return new int[0].GetEnumerator();
            }
        }

        /// <summary>
        /// Class indexer. Allow to get and set the parameter value at a given vector index.
        /// If the vector is not initillized, an error message will be logged.
        /// If the vector is not initillized, or the index is out of boundaries, value 0 will be returned.
        /// For set operations, no value will be set.
        /// </summary>
        /// <param name="index"> The vector index of the element being updated </param>
        /// <returns> In a get operation, the value of the given index </returns>
        public int this[int index]
        {
            get
            {
                if (this.parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + this.name);
                    return 0;
                }

                // Out-of-range or uninitialised reads return 0; writes in those cases are ignored.
                if (this.parameterValue.GetLowerBound(0) <= index && this.parameterValue.GetUpperBound(0) >= index)
                {
                    return this.parameterValue[index];
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                if (this.parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + this.name);
                    return;
                }

                if (this.parameterValue.GetLowerBound(0) <= index && this.parameterValue.GetUpperBound(0) >= index)
                {
                    // Indexer writes neither notify clients nor update ElementCount.
                    this.parameterValue[index] = value;
                }
            }
        }

        public int Length
        {
            get
            {
                if (this.parameterValue != null)
                {
                    return this.parameterValue.Length;
                }
                else
                {
                    return 0;
                }
            }
        }

        public void Resize(int length)
        {
            // A resize to the current length keeps the values; any other length yields a new array
            // of zeros.
            if ((this.parameterValue == null) || (length != this.parameterValue.Length))
            {
                this.parameterValue = new int[length];
                for (int i = 0; i < length; i++)
                {
                    this.parameterValue[i] = 0;
                }

                UpdateAttribute("ElementCount", this.parameterValue.Length);
                NotifyValueChanged(this.parameterValue);
            }
        }

        #endregion

        private int[] HandleValueUpdate(int[] val, bool forceUpdateNotification)
        {
            if (IsLengthDifferent(val.Length))
            {
                // A new array is allocated, so references handed out earlier keep the old
                // contents.
                this.parameterValue = new int[val.Length];
                val.CopyTo(this.parameterValue, 0);
                UpdateAttribute("ElementCount", this.parameterValue.Length);
                NotifyValueChanged(this.parameterValue);
            }
            else if (forceUpdateNotification || IsValueDifferent(val))
            {
                // Copies into the existing array, so references handed out earlier see the new
                // values.
                val.CopyTo(this.parameterValue, 0);
                NotifyValueChanged(this.parameterValue);
            }

            return this.parameterValue;
        }


        /// <summary>
        /// Called only after the lengths are known to be equal, so indexing the stored array is in
        /// range.
        /// </summary>
        private Boolean IsValueDifferent(Int32[] val)
        {
            for (int i = 0; i < val.Length; i++)
            {
                if (val[i] != this.parameterValue[i])
                {
                    return true;
                }
            }
            return false;
        }

        private Boolean IsLengthDifferent(Int32 length)
        {
            if (this.parameterValue == null)
            {
                return true;
            }
            if (this.parameterValue.Length != length)
            {
                return true;
            }
            return false;
        }
    }
}
