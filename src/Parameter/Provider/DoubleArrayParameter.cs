using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Runtime.InteropServices;

using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    #region DoubleArrayParameter
    /// <summary>
    /// A double precision floating point array based parameter
    /// </summary>
    public class DoubleArrayParameter : ParameterBase, IEnumerable
    {
        /// <summary>
        /// Null until the first Set, Update or Resize; Length then reports 0 and the indexer
        /// returns 0.
        /// </summary>
        double[] parameterValue;

        /// <summary>
        /// Is trigged whenever the value of the parameter changes
        /// </summary>
        public new event ParameterValueChangedEventHandler<DoubleArrayParameter, double[]> ParameterValueChanged;

        /// <summary>
        /// Construtor for the parameter
        /// </summary>
        public DoubleArrayParameter()
        {
            parameterValue = null;
            // Marks the parameter as an array of 8-byte reals, so consumers can tell its element
            // type from the flag pair.
            parameterType = VarEnum.VT_ARRAY | VarEnum.VT_R8;	
            // Starts at 0 to match the null value; every reallocation refreshes it.
            AddAttribute("ElementCount", 0);
        }

        /// <summary>
        /// Initialize a new instance of DoubleArrayParameter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="initialValue"></param>
        /// <returns></returns>
        public ParameterBase Initialize(string name, string description, double[] initialValue)
        {
            doInit(name, description);
            // Because the value starts null, this first Set always takes the length-change path,
            // allocates, and notifies.
            Set(initialValue);
            return this;
        }

        //Notify observers of the current value
        public void NotifyChanged()
        {
            NotifyValueChanged(parameterValue); // Signal the event
        }

        /// <summary>
        /// Updates the value of the parameter and notifies observers
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public double[] Set(double[] val)
        {
            return HandleValueUpdate(val, false);
        }

        /// <summary>
        /// Updates the value of the parameter from an object and notifies observers
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public double[] Set(object val)
        {
            // Set value from base class type
            if (val.GetType() == typeof(double[]))
            {
                Set((double[])val);
            }
            // Set value from ParameterBase class type
            else if (val.GetType() == typeof(DoubleArrayParameter))
            {
                Set(((DoubleArrayParameter)val).GetValue());
            }
            else
                MsgLog.LogDebugMessage("Unexpected data type " + this.name);
            // For an unexpected type the value is left unchanged and the current array is
            // returned.
            return parameterValue;
        }

        /// <summary>
        /// Updates the value of the parameter and also signal observers even if the updated value is equal to the current
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public double[] Update(double[] val)
        {
            return HandleValueUpdate(val, true); // Update and notify observers regardless whether the value has changed or not
        }

        /// <summary>
        /// Updates the value of the parameter and a supplied timestamp, and notifies observers
        /// </summary>
        /// <param name="val"></param>
        /// <param name="time"></param>
        public void TimedUpdate(double[] val, ulong time)
        {
            // The timestamp is stored before Update so that subscribers notified during Update see
            // the new time.
            this.timeStamp = time;
            Update(val);
        }

        public override object GetValue()
        {
            return parameterValue;
        }

        protected override void NotifyEventSubscribers()
        {
            if (ParameterValueChanged != null)
                ParameterValueChanged(this, new ParameterValueChangedEventArgs<double[]>(parameterValue, name));
        }

        protected override void CopyTo(out object val)
        {
            // Hands out the live array rather than a copy, so writes by the receiver change this
            // parameter without notification.
            val = parameterValue;
        }

        protected override void CopyFrom(object val, out int result, out string additionalInfo)
        {
            result = 0;
            additionalInfo = "";

            if (val.GetType() == typeof(double[]))
            {
                Set((double[])val);
            }
            else if (val.GetType() == typeof(string))
            {
                int i = 0;
                // A text such as "1.5,2,3" gives three elements; an empty string gives one empty
                // element, which fails to parse.
                string[] split = ((string)val).Split(new char[] { ',' });
                double[] doubleArray = new double[split.Length];
                foreach (string str in split)
                {
                    try
                    {
                        // Invariant culture keeps '.' as the decimal separator whatever the
                        // machine locale is, since ',' already separates elements.
                        doubleArray[i++] = double.Parse(str, CultureInfo.InvariantCulture);
                    }
                    catch (System.FormatException e)
                    {
                        // Code -2 means an element was not a number; -1 covers other parse
                        // failures such as overflow. Either way the stored value is left
                        // untouched.
                        result = -2;
                        additionalInfo = e.Message;
                        return ;
                    }
                    catch (Exception e)
                    {
                        result = -1;
                        additionalInfo = e.Message;
                        return ;
                    }
                }
                // The array is applied only after every element has parsed, so a bad element never
                // leaves a half-updated value.
                Set(doubleArray);
            }
            else
            {
                // Code -8 reports a type other than the array type or string.
                result = -8; //Unexpected data type
                additionalInfo = "Unexpected data type";
                return;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (this.GetType() != obj.GetType())
                return false;

            // cast to this derived type
            DoubleArrayParameter objAsDoubleArrayParameter = (DoubleArrayParameter)obj;
            // compare properties from base class; the values by their elements, two unset values are equal
            if (!StructuralComparisons.StructuralEqualityComparer.Equals(this.parameterValue, objAsDoubleArrayParameter.parameterValue))
                return false;
            if (!String.Equals(this.name, objAsDoubleArrayParameter.name))
                return false;
            if (!this.parameterType.Equals(objAsDoubleArrayParameter.parameterType))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.parameterValue);
        }

        public override string ToString()
        {
            // The elements as CopyFrom parses them: invariant culture, separated by commas.
            return this.parameterValue == null ? "" : String.Join(",", Array.ConvertAll(this.parameterValue, v => v.ToString(CultureInfo.InvariantCulture)));
        }

        #region Implementation of IEnumerable
        public IEnumerator GetEnumerator()
        {
            IEnumerator retVal = new double[0].GetEnumerator();
            // Enumerates nothing while no value is set.
            if (this.parameterValue != null)
                retVal = this.parameterValue.GetEnumerator();
            return retVal;
        }
        #endregion

        public double this[int index]
        {
            get
            {
                double retVal = 0;
                if (parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + this.name);
                    return retVal;
                }

                // Indexes outside the bounds read as 0 instead of throwing.
                if (parameterValue.GetLowerBound(0) <= index && parameterValue.GetUpperBound(0) >= index)
                    retVal = parameterValue[index];
                return retVal;
            }
            set
            {
                if (parameterValue == null)
                {
                    MsgLog.LogDebugMessage("parameterValue == null, " + this.name);
                    return;
                }

                // Writes outside the bounds are ignored. Writes inside them go straight into the
                // array, without notification or an ElementCount update.
                if (parameterValue.GetLowerBound(0) <= index && parameterValue.GetUpperBound(0) >= index)
                    parameterValue[index] = value;

            }
        }

        public int Length
        {
            get
            {
                int retVal = 0;
                if (parameterValue != null)
                    retVal = parameterValue.Length;
                return retVal;
            }
        }

        public void Resize(int length)
        {
            // A resize to the current length keeps the existing contents and raises no
            // notification. Any other length discards all values and fills with zeros.
            if (parameterValue == null || length != parameterValue.Length)
            {
                parameterValue = new double[length];
                for (int i = 0; i < length; i++)
                    parameterValue[i] = 0;
                UpdateAttribute("ElementCount", parameterValue.Length);
                NotifyValueChanged(parameterValue);
            }
        }

        #region Private methods
        private double[] HandleValueUpdate(double[] val, bool forceUpdateNotification)
        {
            // A null val throws here, because its Length is read before any check.
            if (IsLengthDifferent(val.Length))
            {
                // Allocates a new array instead of storing val, so later changes made by the
                // caller to val do not reach the parameter.
                parameterValue = new double[val.Length];
                val.CopyTo(parameterValue, 0);
                // ElementCount changes only on this reallocation path, since equal lengths keep
                // the count.
                UpdateAttribute("ElementCount", parameterValue.Length);
                NotifyValueChanged(parameterValue);
            }
            // Notify if value is different, or notification is forced.
            else if (forceUpdateNotification || IsValueDifferent(val))
            {
                // With equal lengths the existing array is reused in place, so a reference
                // obtained earlier from GetValue sees the new contents.
                val.CopyTo(parameterValue, 0);
                NotifyValueChanged(parameterValue);
            }
            return parameterValue;
        }

        private bool IsValueDifferent(double[] val)
        {
            // Only reached when the lengths match, so indexing parameterValue cannot go out of
            // range.
            for (int i = 0; i < val.Length; i++)
            {
                if (val[i] != parameterValue[i])
                    return true;
            }
            return false;
        }

        private bool IsLengthDifferent(int length)
        {
            if (parameterValue == null)
                return true;
            if (parameterValue.Length != length)
                return true;
            return false;
        }
        #endregion
    }
    #endregion
}
