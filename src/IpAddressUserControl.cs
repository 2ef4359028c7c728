using System;
using System.Linq;
using System.Windows.Forms;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// Simple user control that allows entering and validating IP4 addresses.
    /// This control also ensures that the IP address has a standard format.
    /// Because of that the IpAddress property must be used for get the IP address.
    /// </summary>
    public partial class IpAddressUserControl : UserControl
    {
        /// <summary>
        /// Starts as the invalid placeholder, so IpAddress returns that until a valid address is
        /// set or typed.
        /// </summary>
        private IPv5 ipv5 = IPv5.InvalidIPv5;

        public IpAddressUserControl()
        {
            // Creates maskedTextBoxIP, so it must run before ValidatingType is set.
            InitializeComponent();

            // Configure the masked edit control to use our generator class
            maskedTextBoxIP.ValidatingType = typeof(IPv5);
        }

        public string IpAddress
        {
            get
            {
                // The set end get property is a wrapper for the masked text box. 
                // Apart from the type validation stuff is doesn't do anything else 
                // and it might be better to remove the set/get methods and make the 
                // masked text box public instead.
                return ipv5.ToString(); 
            }

            set
            {
                string strValue = null;
                if (string.IsNullOrEmpty(value) == false)
                {
                    // Check if it's a valid IP address or not
                    try
                    {
                        ipv5 = IPv5.Parse(value);
                        strValue = ipv5.ToStringFixed();    // We need to display it in the standard format here (ie ### instead of #)
                    }
                    catch (ArgumentException)
                    {
                        // Invalid IP address!
                    }
                }

                // If it's a valid IP address use it, else use the invalid format
                if (string.IsNullOrEmpty(strValue))
                {
                    // Empty, null and unparsable input all end here, so the box always gets a
                    // fixed-format string.
                    ipv5 = IPv5.InvalidIPv5;
                    strValue = ipv5.ToStringFixed();
                }

                maskedTextBoxIP.Text = strValue;
            }
        }

        #region Mask input stuff
        public delegate void AddressChangedEventHandler(object sender, EventArgs args);
        /// <summary>
        /// Raised after every type validation, even when the address is invalid or unchanged.
        /// </summary>
        public event AddressChangedEventHandler AddressChanged;

        private void maskedTextBoxIP_MaskInputRejected(object sender, MaskInputRejectedEventArgs e)
        {
        }

        private void maskedTextBoxIP_TextChanged(object sender, EventArgs e)
        {
        }

        private void maskedTextBoxIP_TypeValidationCompleted(object sender, TypeValidationEventArgs e)
        {
            // Just make sure that the IP address is valid
            if (e.IsValidInput)
            {
                // ValidatingType is IPv5, so the masked box has already parsed the text into an
                // IPv5 here.
                ipv5 = e.ReturnValue as IPv5;
            }
            else
            {
                // Retry on the raw text. Any ArgumentException falls back to the invalid
                // placeholder, so a failed entry never keeps the previous address.
                try
                {
                    ipv5 = IPv5.Parse(maskedTextBoxIP.Text);
                }
                catch (ArgumentException)
                {
                    ipv5 = IPv5.InvalidIPv5;
                }
            }

            // Notify event listeners that the IP address has changed
            if (AddressChanged != null)
                AddressChanged(this, new EventArgs());
        }
        #endregion
    }
}
