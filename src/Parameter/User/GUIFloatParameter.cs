/*
 * Binds a float parameter to a WinForms NumericUpDown. The control shows the stored value times
 * scaleFactor, and user edits are divided by it before SetValue. Store callbacks are reposted to
 * the control's thread before the control is touched. The first displayed value applies the
 * Minimum and Maximum limits and only then subscribes to ValueChanged, so that initial display is
 * not written back. LostFocus is hooked at Attach.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using System;
    using System.Windows.Forms;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    public class GUIFloatParameter : FloatParameterProxy
    {
        private NumericUpDown numericUpDown;
        /// <summary>
        /// Set on the control's thread once the first value has set the limits and wired ValueChanged,
        /// whichever thread that value arrived on (ParameterProxy clears firstChange before a marshalled pass).
        /// </summary>
        private bool firstValueShown;
        /// <summary>
        /// Stored 250 shows as 25.0 at the default 0.1, and zero means no scaling. Limits already
        /// applied are not rescaled when this changes.
        /// </summary>
        public Decimal scaleFactor = 0.1M;

        public GUIFloatParameter()
            : base()
        {
        }

        public GUIFloatParameter(string path)
            : base(path)
        {
        }

        public void Attach(Control control)
        {
            // Exact type match, so a control derived from NumericUpDown is not attached.
            if (control.GetType() == typeof(NumericUpDown))
            {
                numericUpDown = (NumericUpDown)control;
                if (numericUpDown != null)
                {
                    // Handle manual updates
                    numericUpDown.LostFocus += new System.EventHandler(this.numericUpDownLostFocus);
                    // don't update: ValueChanged
                }
            }
        }

        protected override void ValueChanged(object val, ulong time, object pIUnkParam)
        {
            // The base stores the value on the calling thread, and again on the control's thread
            // after a repost.
            base.ValueChanged(val, time, pIUnkParam);
            if (numericUpDown != null)
            {
                if (numericUpDown.InvokeRequired)
                {
                    numericUpDown.BeginInvoke(new ValueChangedDelegate(ValueChanged), new object[] { val, time, pIUnkParam });
                    return;
                }

                if (!firstValueShown)
                {
                    // Limits go in before Value because WinForms throws when Value falls outside
                    // Minimum to Maximum.
                    UpdateMinMax(pIUnkParam);
                }
                if (scaleFactor != 0)
                {
                    // The float-to-Decimal cast throws for NaN, infinity or values beyond
                    // Decimal's range.
                    numericUpDown.Value = (Decimal)GetValue() * scaleFactor;
                }
                else
                {
                    numericUpDown.Value = (Decimal)GetValue();
                }

                if (!firstValueShown && numericUpDown != null)
                {
                    numericUpDown.ValueChanged += new System.EventHandler(this.numericUpDownValueChanged);
                    firstValueShown = true;
                }
            }
        }
        protected override void AttributeChanged(string attributeName, object attributeValue, object pIUnkParam)
        {
            if (numericUpDown != null && numericUpDown.InvokeRequired)
            {
                numericUpDown.BeginInvoke(new AttributeChangedDelegate(AttributeChanged),
                                          new object[] { attributeName, attributeValue, pIUnkParam });
                return;
            }
            // Which attribute changed is ignored; both limits are reread from the parameter
            // object.
            UpdateMinMax(pIUnkParam);
        }

        private void numericUpDownValueChanged(object sender, System.EventArgs e)
        {
            if (numericUpDown.Focused)
            {
                if (scaleFactor != 0)
                {
                    // The Decimal quotient is narrowed to float, e.g. at 0.1 an edit to 25.3
                    // stores 253f.
                    SetValue((float)(numericUpDown.Value / scaleFactor));
                }
                else
                {
                    SetValue((float)numericUpDown.Value);
                }
            }
        }
        private void numericUpDownLostFocus(object sender, System.EventArgs e)
        {
            // Commits typed text on leaving the control. If a focused edit already stored the same
            // number, SetValue sees no difference and does nothing.
            if (scaleFactor != 0)
            {
                SetValue((float)(numericUpDown.Value / scaleFactor));
            }
            else
            {
                SetValue((float)numericUpDown.Value);
            }
        }

        private void UpdateMinMax(Object o)
        {
            try
            {
                AttributeCollection attrCol = new AttributeCollection(o);
                if (attrCol.Contains("Minimum"))
                {
                    // The unbox needs a boxed float, so a boxed double throws and is only logged
                    // below. At 0.1, limits of 0 and 1000 map to about 0 to 100.
                    numericUpDown.Minimum = (Decimal)(((float)attrCol["Minimum"].Value) * (float)(scaleFactor != 0 ? scaleFactor : 1));
                }
                if (attrCol.Contains("Maximum"))
                {
                    numericUpDown.Maximum = (Decimal)(((float)attrCol["Maximum"].Value) * (float)(scaleFactor != 0 ? scaleFactor : 1));
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + Path);
            }
        }

    }
}
