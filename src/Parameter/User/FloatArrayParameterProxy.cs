namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    /// <summary>
    /// Float parameter proxy is a wrapper continaing a float array.
    /// Update event generated when the float array is updated. 
    /// </summary>
    public class FloatArrayParameterProxy : ParameterProxy, IFloatArrayParameterProxy
    {
        #region Private Fields
        private float[] _localValue;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public FloatArrayParameterProxy()
            : base()
        {
        }

        /// <summary>
        /// Constructor. Create & register a FloatArrayParaemterProxy for the parameter with the specified path.
        /// </summary>
        /// <param name="path">Parameter path</param>
        public FloatArrayParameterProxy(string path)
            : base(path)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method updates the parameter proxy with a new value. 
        /// This will also generate an value update event.
        /// </summary>
        /// <param name="newValue">Float data to update proxy with</param>
        public void SetValue(float[] newValue)
        {
            // Throws NullReferenceException for a null array.
            if (HandleValueUpdate(newValue, false))
            {
                // hasChanged is set only when the length or some element differs.
                hasChanged = true; // Don't write back to prm
                ValueChangeEventArgs eventArgs = new ValueChangeEventArgs(newValue, 0,
                    ChangeType.PCT_LOCAL, null);
                OnValueChangeEvent(eventArgs);
            }
        }

        /// <summary>
        /// Get float array from parameter proxy. Note that returned array is a reference to local copy
        /// </summary>
        public float[] GetValue()
        {
            // Returns the buffer itself; changes made through it bypass the change check and raise
            // no event.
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
            // Exact type match; any other array type is logged and ignored.
            if (val.GetType() == typeof(float[]))
            {
                // Updates the buffer without raising an event or clearing hasChanged, so it can
                // overwrite an unaccepted edit.
                HandleValueUpdate((float[]) val, false);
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
        /// Copies val into the buffer and reports whether anything changed. A change of length
        /// replaces the buffer, so earlier GetValue results no longer track it. An empty array
        /// against a null buffer counts as a change.
        /// </summary>
        private bool HandleValueUpdate(float[] val, bool forceUpdateNotification)
        {
            if (IsLengthDifferent(val.Length))
            {
                _localValue = new float[val.Length];
                val.CopyTo(_localValue, 0);
                return true;
            }
            
            // The forced path is never used, since both callers pass false.
            if (forceUpdateNotification || IsValueDifferent(val))
            {
                val.CopyTo(_localValue, 0);
                return true;
            }

            return false;
        }

        private bool IsValueDifferent(float[] val)
        {
            // Safe to index _localValue because lengths are equal here. A NaN element always
            // counts as different.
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
