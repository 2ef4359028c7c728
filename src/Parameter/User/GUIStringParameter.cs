/*
 * Binds one Windows Forms control to a string parameter in both directions. Attach hooks the
 * control's edit events so that user input goes to SetValue, which caches the text and marks the
 * proxy changed. Remote values arrive through ValueChanged, which caches them in the base class
 * and then writes them into the control on the control's thread.
 */
using System;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    public class GUIStringParameter : StringParameterProxy
    {
        /// <summary>
        /// Remote updates reach only one of these four controls: ValueChanged checks them in this
        /// order and stops at the first one that is set.
        /// </summary>
        private ComboBox combobox;
        private NumericUpDown numericUpDown;
        private TextBox textBox;
        private Label label;

        /// <summary>
        ///		Default constructor
        /// </summary>
        public GUIStringParameter()
            : base()
        {
        }

        /// <summary>
        ///		This constructor create an object and sets the path to the parameter it represent
        /// </summary>
        public GUIStringParameter(string path)
            : base(path)
        { }

        public void Attach(Control control)
        {
            // Types are compared exactly, so a control derived from ComboBox, or of any other
            // type, matches no branch and stays unbound.
            if (control.GetType() == typeof(ComboBox))
            {
                combobox = (ComboBox) control;
                if (combobox != null)
                {
                    combobox.SelectionChangeCommitted += new System.EventHandler(SelectionChangeCommitted);
                }
            }
            else if (control.GetType() == typeof(NumericUpDown))
            {
                numericUpDown = (NumericUpDown) control;
                if (numericUpDown != null)
                {
                    numericUpDown.ValueChanged += new System.EventHandler(numericUpDownValueChanged);
                    numericUpDown.LostFocus += new System.EventHandler(numericUpDownLostFocus);
                }
            }
            else if (control.GetType() == typeof(TextBox))
            {
                textBox = (TextBox) control;
                if (textBox != null)
                {
                    textBox.TextChanged += new EventHandler(textBoxTextChanged);
                    textBox.LostFocus += new EventHandler(textBoxLostFocus);
                }
            }
            else if (control.GetType() == typeof(Label))
            {
                label = (Label) control;
            }
        }

        /// <summary>
        /// The base conversion runs first, so GetValue already holds the new text when the control
        /// is updated.
        /// </summary>
        protected override void ValueChanged(object val, ulong time, object pIUnkParam)
        {
            base.ValueChanged(val, time, pIUnkParam);
            if (combobox != null)
            {
                if (combobox.InvokeRequired)
                {
                    // BeginInvoke queues this same method with the same arguments on the UI thread
                    // and returns at once. The base conversion then simply runs again there.
                    combobox.BeginInvoke(new ValueChangedDelegate(ValueChanged), new object[] {val, time, pIUnkParam});
                    return;
                }
                // FindStringExact returns -1 for text that is not in the list, which clears the
                // selection. Setting the index from code does not raise SelectionChangeCommitted,
                // so the value is not echoed back.
                combobox.SelectedIndex = combobox.FindStringExact(GetValue());
            }
            else
            {
                if (numericUpDown != null)
                {
                    if (numericUpDown.InvokeRequired)
                    {
                        numericUpDown.BeginInvoke(new ValueChangedDelegate(ValueChanged), new object[] {val, time, pIUnkParam});
                        return;
                    }
                    // Setting Value raises ValueChanged, which calls SetValue. A cached "5" comes
                    // back as "5", so nothing changes, but "05" comes back as "5" and marks the
                    // proxy changed.
                    numericUpDown.Value = int.Parse(GetValue());
                }
                else
                {
                    if (textBox != null)
                    {
                        if (textBox.InvokeRequired)
                        {
                            textBox.BeginInvoke(new ValueChangedDelegate(ValueChanged), new object[] {val, time, pIUnkParam});
                            return;
                        }
                        // The TextChanged raised here passes the same text back to SetValue, which
                        // ignores it.
                        textBox.Text = GetValue();
                    }
                    else
                    {
                        if (label != null)
                        {
                            if (label.InvokeRequired)
                            {
                                label.BeginInvoke(new ValueChangedDelegate(ValueChanged), new object[] {val, time, pIUnkParam});
                                return;
                            }
                            label.Text = GetValue();
                        }
                    }
                }
            }
        }

        void SelectionChangeCommitted(object sender, EventArgs e)
        {
            SetValue(combobox.SelectedItem.ToString());
        }

        void numericUpDownValueChanged(object sender, EventArgs e)
        {
            SetValue(numericUpDown.Value.ToString());
        }

        void textBoxTextChanged(object sender, EventArgs e)
        {
            SetValue(textBox.Text);
        }

        /// <summary>
        /// SetValue skips a string equal to the cache, so this call does something only when the
        /// control and the cache differ.
        /// </summary>
        void numericUpDownLostFocus(object sender, EventArgs e)
        {
            SetValue(numericUpDown.Value.ToString());
        }

        void textBoxLostFocus(object sender, EventArgs e)
        {
            SetValue(textBox.Text);
        }
    }
}
