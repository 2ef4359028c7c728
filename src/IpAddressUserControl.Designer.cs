namespace Lornevia.CommonAndInterfaces.Utility
{
    partial class IpAddressUserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.maskedTextBoxIP = new System.Windows.Forms.MaskedTextBox();
            this.SuspendLayout();
            // 
            // maskedTextBoxIP
            // 
            this.maskedTextBoxIP.AsciiOnly = true;
            this.maskedTextBoxIP.BeepOnError = true;
            this.maskedTextBoxIP.Culture = new System.Globalization.CultureInfo("");
            this.maskedTextBoxIP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.maskedTextBoxIP.Location = new System.Drawing.Point(0, 0);
            this.maskedTextBoxIP.Mask = "099.099.099.099";
            this.maskedTextBoxIP.Name = "maskedTextBoxIP";
            this.maskedTextBoxIP.PromptChar = ' ';
            this.maskedTextBoxIP.Size = new System.Drawing.Size(109, 20);
            this.maskedTextBoxIP.TabIndex = 54;
            this.maskedTextBoxIP.MaskInputRejected += new System.Windows.Forms.MaskInputRejectedEventHandler(this.maskedTextBoxIP_MaskInputRejected);
            this.maskedTextBoxIP.TextChanged += new System.EventHandler(this.maskedTextBoxIP_TextChanged);
            this.maskedTextBoxIP.TypeValidationCompleted += new System.Windows.Forms.TypeValidationEventHandler(this.maskedTextBoxIP_TypeValidationCompleted);
            // 
            // IpAddressUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.maskedTextBoxIP);
            this.Name = "IpAddressUserControl";
            this.Size = new System.Drawing.Size(109, 21);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MaskedTextBox maskedTextBoxIP;
    }
}
