using System;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// This event is emitted only from generic data type parameters (to reduce
    /// number of generic classes). Use the wrapper classes to retrieve the 
    /// event in the "standard" way.
    /// </summary>
    public class ParameterValueChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set only by the internal constructor, so a value cannot change after the event is
        /// raised.
        /// </summary>
        private T    parameterValue;
        private String parameterName;

        /// <summary>
        /// Value.
        /// </summary>
        public T Value
        {
            get
            {
                return parameterValue;
            }
        }

        /// <summary>
        /// Name.
        /// </summary>
        public String Name
        {
            get
            {
                return parameterName;
            }
        }

        // Only to be constructed by sender...
        internal ParameterValueChangedEventArgs(T val, String n)
        {
            // The name is kept as passed; null is accepted.
            parameterValue = val;
            parameterName  = n;
        }
    }
}
