using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    public class StringParameterProxy : ParameterProxy, IStringParameterProxy, IParameterSubscriber2
    {
        /// <summary>
        /// Holds both edits made through SetValue and the last remote value; hasChanged tells
        /// whether it holds an unsent edit.
        /// </summary>
        protected string localValue;

        /// <summary>
        ///		Default constructor
        /// </summary>
        public StringParameterProxy()
            : base()
        {
        }

        /// <summary>
        ///		This constructor create an object and sets the path to the parameter it represent
        /// </summary>
        public StringParameterProxy(string path)
            : base(path)
        {
        }

        /// <summary>
        ///		Sets a new local value for this parameter, will also activate hasChanged!
        /// </summary>
        /// <param name="newValue">The new value to set</param>
        public void SetValue(string newValue)
        {
            // Setting the same value raises no event and does not mark the proxy changed. Local
            // events carry time 0 and no parameter object.
            if (newValue != localValue)
            {
                hasChanged = true;
                localValue = newValue;
                ValueChangeEventArgs args=new ValueChangeEventArgs(newValue,0,ChangeType.PCT_LOCAL,null);
                OnValueChangeEvent(args);
            }
        }

        /// <summary>
        ///		Gets this parameters local cached value.
        /// </summary>
        /// <returns>The local value of this parameter</returns>
        public string GetValue()
        {
            return localValue;
        }

        /// <summary>
        ///	Accept any pending changes, if any.
        /// </summary>
        public override void AcceptChanges()
        {
            // Sends the value synchronously and clears the flag even if the set failed; failures
            // are only logged.
            Set(localValue);
            hasChanged = false;
        }

        /// <summary>
        ///	Reject any pending changes, if any.
        /// </summary>
        public override void RejectChanges()
        {
            // Restores the value the store reported last.
            base.RejectChanges();
        }

        /// <summary>
        ///		The event handler for remote value change events (as opposed to the SetValue()
        ///		local set function).
        ///	<para></para>
        /// </summary>
        /// <param name="val">The new parameter value</param>
        /// <param name="time">Timestamp of new value</param>
        /// <param name="pIUnkParam">Reference to changed parameter object</param>
        protected override void ValueChanged(object val, ulong time, object pIUnkParam)
        {
            // Null becomes an empty string. Values that are neither string nor int leave the
            // previous local value unchanged.
            if (val == null)
            {
                localValue = "";
            }
            else if (val.GetType() == typeof(string))
            {
                localValue = (string)val;
            }
            else if (val.GetType() == typeof(int))
            {
                localValue = ((int)val).ToString();
            }
        }

        protected override void AttributeChanged(string attributeName, object attributeValue, object pIUnkParam)
        {
            base.AttributeChanged(attributeName, attributeValue, pIUnkParam);
        }
    }
}
