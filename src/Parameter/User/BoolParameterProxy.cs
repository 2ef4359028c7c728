/*
 * Keeps a boolean setting as a local 0/1 integer. Edits through SetValue are flagged and raise a
 * local change event, and AcceptChanges hands them to the store. Values coming from the store
 * replace the buffer without any event.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using System;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    public class BoolParameterProxy : ParameterProxy, IBoolParameterProxy
    {

        public BoolParameterProxy()
            : base()
        {
        }

        public BoolParameterProxy(string path)
            : base(path)
        {
        }


        private int localValue = 0;

        public void SetValue(bool newValue)
        {
            // If the store delivered 5, GetValue reads true, yet SetValue(true) compares 1 with 5,
            // so it still marks a change and stores 1.
            int i = (newValue ? 1 : 0);
            if (i != localValue)
            {
                hasChanged = true;
                localValue = i; // Don't write back on prm
                ValueChangeEventArgs e = new ValueChangeEventArgs(i,
                    0, ChangeType.PCT_LOCAL, null);
                OnValueChangeEvent(e);
            }
        }

        public bool GetValue()
        {
            return localValue != 0 ? true : false;
        }

        public override void AcceptChanges()
        {
            // Hands the store the int buffer, not a bool; the flag is cleared only after Set
            // returns.
            Set(localValue);
            hasChanged = false;
        }
        public override void RejectChanges()
        {
            // Restores the value the store reported last.
            base.RejectChanges();
        }

        protected override void ValueChanged(object val, ulong time, object pIUnkParam)
        {
            if (val is Int32)
            {
                // Any Int32 is kept as it is, not normalized to 0 or 1, and hasChanged is left
                // untouched.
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
