/*
 * Holds a parameter whose value is a bool array, which stays null until Initialize, Set, Update or
 * Resize supplies one. Set and Update both pass through HandleValueUpdate. It copies the incoming
 * array, refreshes the ElementCount attribute when the length changes and calls the base
 * NotifyValueChanged. Set notifies only on a real change, while Update always notifies. CopyFrom
 * accepts either a bool[] or a comma-separated string, in the same comma format that ToString
 * writes. The indexer and Resize work on the stored array directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using ParameterInterfaces2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class BoolArrayParameter : ParameterBase, IEnumerable
    {
        /// <summary>
        /// The stored array. Null means unset, which Length, ToString and the enumerator all report
        /// as empty.
        /// </summary>
        private bool[] parameterValue;

        public event ParameterValueChangedEventHandler<BoolArrayParameter, bool[]> ParameterValueChanged;

        public BoolArrayParameter()
            : base()
        {
            parameterValue = null;

            parameterType = (VarEnum.VT_ARRAY | VarEnum.VT_I4);

            // ElementCount starts at 0 to match the null array. HandleValueUpdate and Resize
            // update it whenever the length changes.
            AddAttribute("ElementCount", 0);
        }

        /// <summary>
        /// initialValue must not be null, because HandleValueUpdate reads its Length before
        /// anything else. Returns the instance so the call can be chained.
        /// </summary>
        public ParameterBase Initialize(string name, string description, bool[] initialValue)
        {
            doInit(name, description);

            Set(initialValue);

            return this;
        }

        // To be used on Client's side only.

        public void NotifyChanged()
        {
            // Reports the current array without comparing it to anything, for example after
            // indexer writes, which change elements in place but notify no one.
            NotifyValueChanged(parameterValue);
        }

        /// <summary>
        /// Notifies only when the length or at least one element differs from the stored array.
        /// </summary>
        public bool[] Set(bool[] val)
        {
            return HandleValueUpdate(val, false);
        }

        // Called by the ProxyStub object when the client receives a parameter
        // update from the server.  Depending on the data type, convert the data
        // appropriately.
        public bool[] Set(object val)
        {
            // val must not be null, since GetType is called on it. The exact-type tests mean a
            // subclass of BoolArrayParameter falls to the else branch.
            if (val.GetType() == typeof(bool[]))
            {
                Set((bool[])val);
            }
            else if (val.GetType() == typeof(BoolArrayParameter))
            {
                // GetValue returns object, so this call re-enters Set(object), which then takes
                // the bool[] branch.
                Set(((BoolArrayParameter)val).GetValue());
            }
            else
            {
                MsgLog.LogDebugMessage("Unexpected data type, " + name);
            }

            // Returns the stored array itself, unchanged when the type was not recognised.
            return parameterValue;
        }

        /// <summary>
        /// Like Set, but notifies even when every element is equal. For example, with [true,false]
        /// stored, Update([true,false]) still calls NotifyValueChanged.
        /// </summary>
        public bool[] Update(bool[] val)
        {
            return HandleValueUpdate(val, true);
        }

        public void TimedUpdate(bool[] val, ulong time)
        {
            // The stamp is stored before Update, so it is already set when NotifyValueChanged
            // runs.
            timeStamp = time;

            Update(val);
        }

        // Return the whole structure to the StateManager so it may be transmitted
        // to the PC.
        public override object GetValue()
        {
            return parameterValue;
        }

        protected override void CopyTo(out dynamic val)
        {
            // Hands out the stored array itself, not a copy.
            val = parameterValue;
        }

        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
            {
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<bool[]>(parameterValue, name));
            }
        }

        protected override void CopyFrom(dynamic val, out int result, out string additionalInfo)
        {
            // Status 0 means success. The string branch reports -2 for a token that bool.Parse
            // rejects and -1 for any other exception, and other types give -8.
            result = 0;
            additionalInfo = "";

            if (val.GetType() == typeof(bool[]))
            {
                // val is dynamic, so overload resolution happens at run time and picks Set(bool[])
                // for a bool[] argument.
                Set(val);
            }
            else if (val.GetType() == typeof(string))
            {
                // Splits on commas only. "True,False" gives two tokens that bool.Parse accepts in
                // any letter case. An empty string yields one empty token and fails with -2.
                string[] tokens = val.Split(new char[] { ',' });

                bool[] newValue = new bool[tokens.Length];

                int i = 0;

                foreach (string s in tokens)
                {
                    try
                    {
                        newValue[i++] = bool.Parse(s);
                    }
                    catch (FormatException fe)
                    {
                        result = -2;
                        additionalInfo = fe.Message;
                        return;
                    }
                    catch (Exception e)
                    {
                        result = -1;
                        additionalInfo = e.Message;
                        return;
                    }
                }

                // Set runs only after every token has parsed, so a failing token leaves the stored
                // array untouched.
                Set(newValue);
            }
            else
            {
                result = -8;
                additionalInfo = "Unexpected data type";
                return;
            }
        }

        public override bool Equals(Object obj)
        {
            if (obj == null) return false;

            if (GetType() != obj.GetType()) return false;

            BoolArrayParameter p = (BoolArrayParameter)obj;

            // Compares the elements; two unset values are equal.
            if (!StructuralComparisons.StructuralEqualityComparer.Equals(parameterValue, p.parameterValue)) return false;

            if (!String.Equals(name, p.name)) return false;

            if (!parameterType.Equals(p.parameterType)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes only the elements, which stays consistent with Equals because equal instances
            // always have equal elements.
            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(parameterValue);
        }

        public override String ToString()
        {
            // String.Join prints bools as True/False, so [true,false] becomes "True,False", which
            // the string branch of CopyFrom reads back.
            return parameterValue == null ? "" : String.Join(",", parameterValue);
        }

        /// <summary>
        /// Enumerates nothing when no array is set.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            if (parameterValue != null)
            {
                return parameterValue.GetEnumerator();
            }
            return new bool[0].GetEnumerator();
        }

        public bool this[int index]
        {
            get
            {
                if (parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + name);
                    return false;
                }

                // A C# bool[] has lower bound 0, so this accepts 0 through Length-1. A negative or
                // too large index reads as false.
                if ((parameterValue.GetLowerBound(0) <= index) && (parameterValue.GetUpperBound(0) >= index))
                {
                    return parameterValue[index];
                }

                return false;
            }
            set
            {
                if (parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + name);
                    return;
                }

                // Out-of-range writes are dropped silently. In-range writes neither notify nor
                // touch ElementCount, since the length does not change.
                if ((parameterValue.GetLowerBound(0) <= index) && (parameterValue.GetUpperBound(0) >= index))
                {
                    parameterValue[index] = value;
                }
            }
        }

        public Int32 Length
        {
            get
            {
                if (parameterValue != null)
                {
                    return parameterValue.Length;
                }
                // Unset and empty arrays both report 0.
                return 0;
            }
        }

        public void Resize(Int32 length)
        {
            // The same length is a no-op that keeps the current elements. Any other length,
            // including a first call on an unset parameter, replaces the array with all-false
            // elements and notifies.
            if ((parameterValue == null) || (length != parameterValue.Length))
            {
                parameterValue = new bool[length];

                for (int i = 0; i < length; ++i) parameterValue[i] = false;

                UpdateAttribute("ElementCount", parameterValue.Length);

                NotifyValueChanged(parameterValue);
            }
        }

        private bool[] HandleValueUpdate(bool[] val, bool forceUpdateNotification)
        {
            // A length change, including the first value, allocates a fresh array and copies into
            // it, so the caller's array is never stored. For example, with [true] stored,
            // Set([true,false]) gives a new two-element array and ElementCount 2.
            if (IsLengthDifferent(val.Length))
            {
                parameterValue = new bool[val.Length];

                val.CopyTo(parameterValue, 0);

                UpdateAttribute("ElementCount", parameterValue.Length);

                NotifyValueChanged(parameterValue);
            }
            else
            {
                if (forceUpdateNotification || IsValueDifferent(val))
                {
                    // With the same length, elements are copied into the existing array, so
                    // references handed out earlier see the new values.
                    val.CopyTo(parameterValue, 0);

                    NotifyValueChanged(parameterValue);
                }
            }

            return parameterValue;
        }

        private Boolean IsValueDifferent(bool[] val)
        {
            // Called only when the lengths match, so indexing both arrays up to val.Length stays
            // in range. Stops at the first mismatch.
            for (int i = 0; i < val.Length; ++i)
            {
                if (val[i] != parameterValue[i])
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsLengthDifferent(Int32 length)
        {
            // An unset array counts as a length change, so the first value always allocates and
            // notifies, even an empty one.
            if (parameterValue == null)
            {
                return true;
            }

            if (parameterValue.Length != length)
            {
                return true;
            }

            return false;
        }
    }
}
