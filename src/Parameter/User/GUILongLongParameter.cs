/*
 * Binds an unsigned 64-bit parameter either to a WinForms NumericUpDown, shown scaled by
 * scaleFactor, or to a CheckBox, shown checked for any nonzero value. Store callbacks are reposted
 * to the control's thread before the control is touched. For the spinner, the first displayed
 * value applies the limits and only then subscribes to ValueChanged. LostFocus and CheckedChanged
 * are hooked at Attach. When both controls are attached, store values update only the spinner.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using System;
    using System.Windows.Forms;
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    public class GUILongLongParameter : LongLongParameterProxy
    {
        private NumericUpDown numericUpDown;
        /// <summary>
        /// Set on the control's thread once the first value has set the limits and wired ValueChanged,
        /// whichever thread that value arrived on (ParameterProxy clears firstChange before a marshalled pass).
        /// </summary>
        private bool firstValueShown;
        private CheckBox checkBox;
        /// <summary>
        /// Stored 250 shows as 25.0 at the default 0.1, and zero disables scaling. Limits already
        /// applied are not rescaled when this changes.
        /// </summary>
        public Decimal scaleFactor = 0.1M;

        public GUILongLongParameter()
            : base()
        {
        }

        public GUILongLongParameter(string path)
            : base(path)
        {
        }

        public void Attach(Control control)
        {
            // Each call attaches one control, matched by exact type; any other control type is
            // ignored.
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
            else if (control.GetType() == typeof(CheckBox))
            {
                checkBox = (CheckBox)control;
                if (checkBox != null)
                {
                    checkBox.CheckedChanged += new System.EventHandler(this.checkBoxCheckedChanged);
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
                    // A UInt64 converts to Decimal exactly, so 250 * 0.1 gives 25.0 with no
                    // rounding.
                    numericUpDown.Value = GetValue() * scaleFactor;
                }
                else
                {
                    numericUpDown.Value = GetValue();
                }

                if (!firstValueShown && numericUpDown != null)
                {
                    numericUpDown.ValueChanged += new System.EventHandler(this.numericUpDownValueChanged);
                    firstValueShown = true;
                }
            }
            else if (checkBox != null)
            {
                if (checkBox.InvokeRequired)
                {
                    // The checkbox path has no first-value step and no limits.
                    checkBox.BeginInvoke(new ValueChangedDelegate(ValueChanged), new object[] { val, time, pIUnkParam });
                    return;
                }

                checkBox.Checked = GetValue() != 0 ? true : false;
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
            // Only focused edits are taken; values set by code are not written back.
            if (!numericUpDown.Focused)
                return;
            if (scaleFactor != 0)
            {
                // The cast truncates toward zero, so at 0.1 an edit to 25.37 stores 253. A
                // negative quotient throws OverflowException.
                SetValue((UInt64)(numericUpDown.Value / scaleFactor));
            }
            else
            {
                SetValue((UInt64)numericUpDown.Value);
            }
        }
        private void numericUpDownLostFocus(object sender, System.EventArgs e)
        {
            if (scaleFactor != 0)
            {
                // The same conversion runs on leaving the control. A number already stored by a
                // focused edit is skipped by SetValue.
                SetValue((UInt64)(numericUpDown.Value / scaleFactor));
            }
            else
            {
                SetValue((UInt64)numericUpDown.Value);
            }
        }
        private void checkBoxCheckedChanged(object sender, System.EventArgs e)
        {
            // Only a change of the shown state is taken, not the box following a stored value.
            if (checkBox.Checked != (GetValue() != 0))
                SetValue(Convert.ToUInt64(checkBox.Checked));
        }

        private void UpdateMinMax(Object o)
        {
            try
            {
                AttributeCollection attrCol = new AttributeCollection(o);
                if (attrCol.Contains("Minimum"))
                {
                    // The unbox needs a boxed UInt64, so a boxed Int64 or int throws and is only
                    // logged below. At 0.1, limits of 0 and 1000 become 0 to 100.
                    numericUpDown.Minimum = ((UInt64)attrCol["Minimum"].Value) * (scaleFactor != 0 ? scaleFactor : 1);
                }
                if (attrCol.Contains("Maximum"))
                {
                    numericUpDown.Maximum = ((UInt64)attrCol["Maximum"].Value) * (scaleFactor != 0 ? scaleFactor : 1);
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + Path);
            }
        }

    }
}
