namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    /// <summary>
    /// Int parameter proxy is a wrapper continaing an int array.
    /// Update event generated when the int array is updated. 
    /// </summary>
    public class IntArrayParameterProxy : ParameterProxy, IIntArrayParameterProxy
    {
        #region Private Fields
        private int[] _localValue;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public IntArrayParameterProxy()
            : base()
        {
        }

        /// <summary>
        /// Constructor. Create & register a IntArrayParaemterProxy for the parameter with the specified path.
        /// </summary>
        /// <param name="path">Parameter path</param>
        public IntArrayParameterProxy(string path)
            : base(path)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method updates the parameter proxy with a new value. 
        /// This will also generate an value update event.
        /// </summary>
        /// <param name="newValue">Int data to update proxy with</param>
        public void SetValue(int[] newValue)
        {
            // A null array throws NullReferenceException.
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
        /// Get int array from parameter proxy. Note that returned array is a reference to local copy
        /// </summary>
        public int[] GetValue()
        {
            // Returns the buffer itself; edits through it are not detected and raise no event.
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
            // Only int[] is accepted; other types are logged and ignored.
            if (val.GetType() == typeof(int[]))
            {
                // No event and no hasChanged reset; this can overwrite an unaccepted edit.
                HandleValueUpdate((int[]) val, false);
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
        /// Copies val and reports a change. A new length allocates a new buffer, detaching arrays
        /// returned earlier. An empty array against a null buffer is a change.
        /// </summary>
        private bool HandleValueUpdate(int[] val, bool forceUpdateNotification)
        {
            if (IsLengthDifferent(val.Length))
            {
                _localValue = new int[val.Length];
                val.CopyTo(_localValue, 0);
                return true;
            }
            
            // Both callers pass false, so forcing never happens.
            if (forceUpdateNotification || IsValueDifferent(val))
            {
                val.CopyTo(_localValue, 0);
                return true;
            }

            return false;
        }

        private bool IsValueDifferent(int[] val)
        {
            // Lengths match here, so _localValue[i] is in range.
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
