/*
 * Buffers an int setting. SetValue flags local edits and raises a local change event, and
 * AcceptChanges hands the buffer to the store and clears the flag. Values from the store replace
 * the buffer without an event.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using System;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    public class IntParameterProxy : ParameterProxy, IIntParameterProxy
    {

        public IntParameterProxy()
            : base()
        {
        }

        public IntParameterProxy(string path)
            : base(path)
        {
        }


        private int localValue = 0;

        public void SetValue(int newValue)
        {
            // Setting the current value again does nothing: no flag and no event.
            if (newValue != localValue)
            {
                hasChanged = true;
                localValue = newValue; // Don't write back on prm
                ValueChangeEventArgs e = new ValueChangeEventArgs(newValue,
                    0, ChangeType.PCT_LOCAL, null);
                OnValueChangeEvent(e);
            }
        }

        public int GetValue()
        {
            return localValue;
        }

        public override void AcceptChanges()
        {
            Set(localValue);
            // Cleared only after Set returns, so an exception from Set leaves the edit marked as
            // pending.
            hasChanged = false;
        }
        public override void RejectChanges()
        {
            // Restores the value the store reported last.
            base.RejectChanges();
        }

        protected override void ValueChanged(object val, ulong time, object pIUnkParam)
        {
            // Only a boxed Int32 matches; a boxed long or short is logged and the old value is
            // kept.
            if (val is Int32)
            {
                localValue = (int)val;
                return;
            }
            MsgLog.LogDebugMessage("Unexpected data type for: " + Path);
        }

        protected override void AttributeChanged(string attributeName, object attributeValue, object pIUnkParam)
        {
        }
    }
}
