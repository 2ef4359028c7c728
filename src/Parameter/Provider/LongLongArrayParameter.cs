/*
 * Holds a parameter whose value is a ulong array, which stays null until Initialize, Set, Update
 * or Resize supplies one. Set and Update both pass through HandleValueUpdate, which copies the
 * input, keeps the ElementCount attribute in step with the length and calls NotifyValueChanged.
 * Set notifies only when something differs, while Update always notifies. CopyFrom takes a ulong[]
 * or a comma-separated string of numbers, matching the ToString output. The indexer reads and
 * writes elements in place, and Resize replaces the array with zeros.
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
    public class LongLongArrayParameter : ParameterBase, IEnumerable
    {
        /// <summary>
        /// The stored array. Null means unset, and Length, ToString and the enumerator treat that
        /// as empty.
        /// </summary>
        private ulong[] parameterValue;

        public event ParameterValueChangedEventHandler<LongLongArrayParameter, ulong[]> ParameterValueChanged;

        public LongLongArrayParameter()
            : base()
        {
            parameterValue = null;

            parameterType = (VarEnum.VT_ARRAY | VarEnum.VT_I8);

            // ElementCount starts at 0 for the null array and is refreshed on every length change.
            AddAttribute("ElementCount", 0);
        }

        public ParameterBase Initialize(string name, string description, ulong[] initialValue)
        {
            // initialValue must not be null, because HandleValueUpdate reads its Length first.
            doInit(name, description);

            Set(initialValue);

            return this;
        }

        // To be used on Client's side only.

        public void NotifyChanged()
        {
            // Reports the current array without checking for differences, which is how in-place
            // indexer writes can be announced.
            NotifyValueChanged(parameterValue);
        }

        /// <summary>
        /// Stores and notifies only when the length or some element differs.
        /// </summary>
        public ulong[] Set(ulong[] val)
        {
            return HandleValueUpdate(val, false);
        }

        // Called by the ProxyStub object when the client receives a parameter
        // update from the server.  Depending on the data type, convert the data
        // appropriately.
        public ulong[] Set(object val)
        {
            // Exact type comparisons, so a subclass of LongLongArrayParameter is logged as
            // unexpected. A null val fails at GetType.
            if (val.GetType() == typeof(ulong[]))
            {
                Set((ulong[])val);
            }
            else if (val.GetType() == typeof(LongLongArrayParameter))
            {
                // GetValue is typed as object, so this re-enters Set(object) and then takes the
                // ulong[] branch.
                Set(((LongLongArrayParameter)val).GetValue());
            }
            else
            {
                MsgLog.LogDebugMessage("Unexpected data type, " + name);
            }

            // The stored array itself. It is left unchanged when the type was not recognised.
            return parameterValue;
        }

        public ulong[] Update(ulong[] val)
        {
            // Forces notification even when the elements are equal, for example storing [1,2]
            // again.
            return HandleValueUpdate(val, true);
        }

        public void TimedUpdate(ulong[] val, ulong time)
        {
            // Set before Update, so the new stamp is in place when notification runs.
            timeStamp = time;

            Update(val);
        }

        // Return the whole structure to the StateManager so it may be transmitted
        // to the PC.
        public override object GetValue()
        {
            return parameterValue;
        }

        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
            {
                // The event carries the live array, so later in-place edits are visible through
                // the same reference.
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<ulong[]>(parameterValue, name));
            }
        }

        protected override void CopyTo(out dynamic val)
        {
            // The stored array itself, not a copy.
            val = parameterValue;
        }

        protected override void CopyFrom(dynamic val, out int result, out string additionalInfo)
        {
            // 0 means success. Otherwise -2 means ulong.Parse reported a format error, -1 means
            // any other exception and -8 means an unsupported type.
            result = 0;
            additionalInfo = "";

            if (val.GetType() == typeof(ulong[]))
            {
                // Runtime binding on the dynamic val chooses Set(ulong[]) for a ulong[] argument.
                Set(val);
            }
            else if (val.GetType() == typeof(string))
            {
                // For example, "1,2" gives [1,2]. "1,,2" has an empty middle token, which throws
                // FormatException and gives -2. "-1" or "18446744073709551616" throws
                // OverflowException and gives -1.
                string[] tokens = val.Split(new char[] { ',' });

                ulong[] newValue = new ulong[tokens.Length];

                int i = 0;

                foreach (string s in tokens)
                {
                    try
                    {
                        newValue[i++] = ulong.Parse(s);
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

                // Reached only after every token has parsed, so any failure leaves the stored
                // array as it was.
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

            LongLongArrayParameter p = (LongLongArrayParameter)obj;

            // Compares the elements; two unset values are equal.
            if (!StructuralComparisons.StructuralEqualityComparer.Equals(parameterValue, p.parameterValue)) return false;

            if (!String.Equals(name, p.name)) return false;

            if (!parameterType.Equals(p.parameterType)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes only the elements. Equal instances always have equal elements, so this
            // matches Equals.
            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(parameterValue);
        }

        public override String ToString()
        {
            // For example, [1,2] becomes "1,2", which the string branch of CopyFrom parses back.
            return parameterValue == null ? "" : String.Join(",", parameterValue);
        }

        public IEnumerator GetEnumerator()
        {
            if (parameterValue != null)
            {
                return parameterValue.GetEnumerator();
            }
            // Enumerates nothing when unset.
            return new ulong[0].GetEnumerator();
        }

        public ulong this[int index]
        {
            get
            {
                if (parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + name);
                    return 0;
                }

                // The lower bound of a ulong[] is 0, so this admits 0 through Length-1. Other
                // indexes read as 0.
                if ((parameterValue.GetLowerBound(0) <= index) && (parameterValue.GetUpperBound(0) >= index))
                {
                    return parameterValue[index];
                }

                return 0;
            }
            set
            {
                if (parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + name);
                    return;
                }

                // Out-of-range writes are ignored. In-range writes do not notify and do not change
                // ElementCount.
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
                // Unset and empty both give 0.
                return 0;
            }
        }

        public void Resize(Int32 length)
        {
            // Requesting the current length keeps the elements. Any other length, or a first call
            // when unset, replaces them with zeros, updates ElementCount and notifies.
            if ((parameterValue == null) || (length != parameterValue.Length))
            {
                parameterValue = new ulong[length];

                for (int i = 0; i < length; ++i) parameterValue[i] = 0;

                UpdateAttribute("ElementCount", parameterValue.Length);

                NotifyValueChanged(parameterValue);
            }
        }

        private ulong[] HandleValueUpdate(ulong[] val, bool forceUpdateNotification)
        {
            // A length change, including the first value, allocates a new array and copies into
            // it, so the caller's array is never stored. For example, with [5] stored, Set([5,6])
            // gives a new two-element array and ElementCount 2.
            if (IsLengthDifferent(val.Length))
            {
                parameterValue = new ulong[val.Length];

                val.CopyTo(parameterValue, 0);

                UpdateAttribute("ElementCount", parameterValue.Length);

                NotifyValueChanged(parameterValue);
            }
            else
            {
                if (forceUpdateNotification || IsValueDifferent(val))
                {
                    // With the same length, the copy goes into the existing array, so references
                    // handed out earlier see the new values.
                    val.CopyTo(parameterValue, 0);

                    NotifyValueChanged(parameterValue);
                }
            }

            return parameterValue;
        }

        private Boolean IsValueDifferent(ulong[] val)
        {
            // Only called when lengths match, so both arrays are indexed safely up to val.Length.
            // Returns at the first mismatch.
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
            // Treating unset as a length change makes the first value always allocate and notify,
            // even when it is empty.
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
