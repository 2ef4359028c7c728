/*
 * Buffers a float setting. SetValue flags local edits and raises a local change event, and
 * AcceptChanges sends the buffer to the store and clears the flag. Values arriving from the store
 * replace the buffer without an event.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    public class FloatParameterProxy : ParameterProxy, IFloatParameterProxy
    {

        public FloatParameterProxy()
            : base()
        {
        }

        public FloatParameterProxy(string path)
            : base(path)
        {
        }


        private float localValue = 0;

        public void SetValue(float newValue)
        {
            // Plain inequality: setting NaN again always counts as a change, since NaN never
            // equals itself, while 0f and -0f compare equal.
            if (newValue != localValue)
            {
                hasChanged = true;
                localValue = newValue; // Don't write back on prm
                ValueChangeEventArgs e = new ValueChangeEventArgs(newValue,
                    0, ChangeType.PCT_LOCAL, null);
                OnValueChangeEvent(e);
            }
        }

        public float GetValue()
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
            // Only a boxed float matches; a boxed double is logged and dropped, leaving the old
            // value.
            if (val is float)
            {
                localValue = (float)val;
                return;
            }
            MsgLog.LogDebugMessage("Unexpected data type for: " + Path);
        }

        protected override void AttributeChanged(string attributeName, object attributeValue, object pIUnkParam)
        {
        }
    }
}
