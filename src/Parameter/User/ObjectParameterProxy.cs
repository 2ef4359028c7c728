using System;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    /// <summary>
    /// Object parameter proxy is a wrapper containing an object.
    /// </summary>
    public class ObjectParameterProxy : ParameterProxy, IObjectParameterProxy
    {
        #region Private Fields
        
        /// <summary>
        /// Starts as a boxed int 0, so GetValue returns 0, not null, before any value arrives.
        /// </summary>
        private object localValue = 0;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public ObjectParameterProxy() : base() { }
        /// <summary>
        /// Constructor. Create & register a ObjectParameterProxy for the parameter with the specified path.
        /// </summary>
        /// <param name="path">Parameter path</param>
        public ObjectParameterProxy(string path) : base(path) { }
        #endregion

        #region Public Methods

        /// <summary>
        /// Buffers the value; it reaches the store only through AcceptChanges.
        /// </summary>
        public void SetValue(object newValue)
        {
            if (!Equals(newValue, localValue))
            {
                hasChanged = true;
                localValue = newValue;
                OnValueChangeEvent(new ValueChangeEventArgs(newValue, 0, ChangeType.PCT_LOCAL, null));
            }
        }

        /// <summary>
        /// Get object from parameter proxy.
        /// </summary>
        public object GetValue()
        {
            return localValue;
        }

        public override void AcceptChanges()
        {
            // Sends whatever the buffer holds, the initial boxed 0 included.
            Set(localValue);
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
            localValue = val;
        }

        protected override void AttributeChanged(string attributeName, object attributeValue, object pIUnkParam)
        {
            //Empty method in this class
        }

        #endregion
    }
}
