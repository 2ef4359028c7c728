namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using Lornevia.CommonAndInterfaces.Utility.Logging;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;

    /// <summary>
    /// Double parameter proxy is a wrapper containing a double array
    /// Update event generated when the double array is updated. 
    /// </summary>
    public class DoubleArrayParameterProxy : ParameterProxy, IDoubleArrayParameterProxy
    {
        #region Private Fields
        private double[] _localValue;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public DoubleArrayParameterProxy() : base() { }

        /// <summary>
        /// Constructor. Create & register a DoubleArrayParenterProxy for the parameter with the specified path.
        /// </summary>
        /// <param name="path">Parameter path</param>
        public DoubleArrayParameterProxy(string path) : base(path) { }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method updates the parameter proxy with a new value.
        /// This will also generate a value update event.
        /// </summary>
        /// <param name="newValue">Double data to update proxy with</param>
        public void SetValue(double[] newValue)
        {
            // Throws NullReferenceException for a null array.
            if (HandleValueUpdate(newValue, false))
            {
                // Set only when the length or some element differs.
                hasChanged = true; // Don't write back on prm
                ValueChangeEventArgs eventArgs = new ValueChangeEventArgs(newValue, 0,
                    ChangeType.PCT_LOCAL, null);
                OnValueChangeEvent(eventArgs);
            }
        }

        /// <summary>
        /// Get double array from parameter proxy. Note that returned array is a reference to local copy
        /// </summary>
        public double[] GetValue()
        {

            // Returns the buffer itself; edits through it skip the change check and raise no
            // event.
            return _localValue;
        }

        public override void AcceptChanges()
        {
            // Writes the buffered array to the store.
            Set(_localValue);
            hasChanged = false;
        }

        public override void RejectChanges()
        {
            // Restores the value the store reported last.
            base.RejectChanges();
        }


        /// <summary>
        /// Called from ParameterProxy class when a new value is available from the parameter subscriber
        /// </summary>
        protected override void ValueChanged(object val, ulong time, object pIUnkParam)
        {
            if (val == null)
            {
                MsgLog.LogDebugMessage("Value was null for: " + Path);
                return;
            }
            // Exact type match; other types are logged and ignored.
            if (val.GetType() == typeof(double[]))
            {
                // No event and hasChanged is left as it was, so this can overwrite an unaccepted
                // edit.
                HandleValueUpdate((double[])val, false);
                return;
            }
            MsgLog.LogDebugMessage("Unexpected data type for: " + Path);
        }

        protected override void AttributeChanged(string attributeName, object attributeValue, object pIUnkParam)
        {
            //Empty method in this class
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies val and reports a change. A length change reallocates the buffer, detaching
        /// arrays returned earlier. An empty array against a null buffer is a change.
        /// </summary>
        private bool HandleValueUpdate(double[] val, bool forceUpdateNotification)
        {
            if (IsLengthDifferent(val.Length))
            {
                _localValue = new double[val.Length];
                val.CopyTo(_localValue, 0);
                return true;
            }
            
            // Both callers pass false, so the forced branch is unused.
            if (forceUpdateNotification || IsValueDifferent(val))
            {
                val.CopyTo(_localValue, 0);
                return true;
            }

            return false;
        }

        private bool IsValueDifferent(double[] val)
        {
            // Lengths are equal here, so indexing is in range. NaN elements always compare as
            // different.
            for (int i = 0; i < val.Length; i++)
            {
                if (val[i] != _localValue[i])
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsLengthDifferent(int length)
        {
            if (_localValue == null)
            {
                return true;
            }
            if (_localValue.Length != length)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
