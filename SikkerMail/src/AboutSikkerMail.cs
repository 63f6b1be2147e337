/*
 * Shows a fixed-size modal dialog with the product name, the running assembly's version and a
 * logo. When a language dictionary is present, the Load handler replaces the designer texts with
 * looked-up ones. It then always appends the assembly version to the version label.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace SikkerMail
{
    /// <summary>
    /// Modal about box with the product name, the add-in's version and the logo. The Outlook
    /// version is taken for the callers' sake; the box looks the same for every version.
    /// </summary>
    public class AboutSikkerMail : Form
    {
        /// <summary>
        /// Either the dictionary passed in or null; null keeps the designer texts on Load.
        /// </summary>
        private Dictionary<string, string> Local_Language;

        #region Constructors

        /// <summary>
        /// Without a dictionary the texts of the running add-in are used; when there is none either,
        /// the designer texts are kept.
        /// </summary>
        public AboutSikkerMail()
            : this(AddinModule.CurrentInstance?.Local_Language, 0)
        {
        }

        /// <summary>
        /// The controls must exist before Load runs, so InitializeComponent comes first;
        /// outlookVersion is not read.
        /// </summary>
        public AboutSikkerMail(Dictionary<string, string> local_Language, int outlookVersion)
        {
            InitializeComponent();
            Local_Language = local_Language;
        }

        #endregion

        #region Events

        private void AboutSikkerMail_Load(object sender, EventArgs e)
        {
            // A null dictionary skips every lookup, so GetLocalText is never reached with a null
            // dictionary from here.
            if (Local_Language != null)
            {
                // The title text looked up by its key is used as a format string, with the product
                // name filling its placeholder.
                this.Text = string.Format(GetLocalText("1089"), GetLocalText("1000"));
                lblProduct.Text = GetLocalText("1000");
                lblVersion.Text = GetLocalText("1001");
                btnOK.Text = GetLocalText("1005");
            }
            lblVersion.Text += " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A missing key shows "&lt;number&gt; - n/a" so the gap is visible in the UI.
        /// </summary>
        public string GetLocalText(string text_Number)
        {
            string text = "";
            try
            {
                // A null dictionary throws here; the catch logs it and the method returns the
                // empty string.
                if (Local_Language.ContainsKey(text_Number))
                {
                    text = Local_Language[text_Number];
                }
                else
                {
                    text = text_Number + " - n/a";
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetLocalText()", ex);
            }
            return text;
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnOK is both AcceptButton and CancelButton, so Enter and Esc both close the form with
        /// DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.lblProduct = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            this.pbLogo.Image = global::SikkerMail.Properties.Resources.Fenriria_Logo;
            this.pbLogo.Location = new System.Drawing.Point(12, 12);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(64, 64);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLogo.TabIndex = 0;
            this.pbLogo.TabStop = false;
            // 
            // lblProduct
            // 
            this.lblProduct.AutoSize = true;
            this.lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.lblProduct.Location = new System.Drawing.Point(90, 20);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Size = new System.Drawing.Size(95, 20);
            this.lblProduct.TabIndex = 1;
            this.lblProduct.Text = "SecureMail";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(92, 50);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(42, 13);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "Version";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(217, 95);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // AboutSikkerMail
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(304, 130);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblProduct);
            this.Controls.Add(this.pbLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutSikkerMail";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Om SecureMail";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.AboutSikkerMail_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.Label lblProduct;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Button btnOK;

        #endregion
    }
}
