/*
 * Dialog for typing a barcode number. OK is enabled only once the text passes isValidNumber, which
 * reruns on each text change and once via a one-shot 50 ms timer after start-up, so text preset
 * through BarcodeNumber is checked too. The window position is written to a current-user registry
 * key on closing and read back on load; it takes effect because the form uses manual start
 * positioning.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Belveza.Imaging.Barcode
{
    public class FormInputBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblBarcodeEnter;
        private System.Windows.Forms.Label lblErrorDisplay;
        private System.Windows.Forms.Panel panelMain;
        /// <summary>
        /// Starts enabled with a 50 ms interval in InitializeComponent and switches itself off on
        /// its first tick.
        /// </summary>
        private System.Windows.Forms.Timer tmrCheck;
        private System.Windows.Forms.TextBox txtBarcodeNumber;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FormInputBox()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }


        /// <summary>
        /// The base Closing handlers run first, and the position is saved afterwards regardless of
        /// whether e.Cancel was set.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\ELO Digital\SWXBarcodeLib\InputBox");
            key.SetValue("Top", this.Top);
            key.SetValue("Left", this.Left);
            key.Close();
        }

        /// <summary>
        /// Disabling first makes this a single tick that validates whatever text was present when
        /// the form opened.
        /// </summary>
        private void tmrCheck_Tick(object sender, System.EventArgs e)
        {
            tmrCheck.Enabled = false;
            txtBarcodeNumber_TextChanged(txtBarcodeNumber, new EventArgs());
        }

        /// <summary>
        /// Returns 0 when valid, 1 for a non-digit in the first seven characters, 2 for a bad date,
        /// and -1 for empty or too-short text; it also sets the error label and the OK button.
        /// </summary>
        private int isValidNumber()
        {
            int result = -1;
            string text = txtBarcodeNumber.Text;
            string failedCheck = "";
            if (text.Length > 0)
            {
                string digitPart = text;
                // Only the first seven characters are checked for digits, so in 0315123X the
                // trailing X passes.
                if (text.Length > 7)
                {
                    digitPart = text.Substring(0, 7);
                }
                for (int iPos = 0; iPos < digitPart.Length; iPos++)
                {
                    if (!(Char.IsDigit(digitPart[iPos])))
                    {
                        result = 1;
                        failedCheck = "Nummernprüfung";
                        break;
                    }
                }
                // The first four characters are read as MMdd in the current year, e.g. 0230 fails
                // as February 30 and 0229 passes only in leap years.
                if (failedCheck == System.String.Empty && !(text.Length < 4))
                {
                    string dateText = System.DateTime.Now.Year.ToString() + text.Substring(0, 4);
                    DateTime dt = DateTime.MinValue;
                    if (!DateTime.TryParseExact(dateText, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out dt))
                    {
                        result = 2;
                        failedCheck = "Datum";
                    }
                }
                // Length 8 or more is required; 0315123 passes both checks but stays at -1 with no
                // error shown and OK disabled.
                if (failedCheck == System.String.Empty && !(text.Length < 8))
                {
                    result = 0;
                }
            }
            //Fehlermeldung setzen
            if (failedCheck == System.String.Empty)
            {
                lblErrorDisplay.Visible = false;
            }
            else
            {
                lblErrorDisplay.Text = "Keine gültige Eingabe (" + failedCheck + ")";
                lblErrorDisplay.Visible = true;
            }
            if (result == 0)
            {
                cmdOK.Enabled = true;
                return result;
            }
            else
            {
                cmdOK.Enabled = false;
                return result;
            }
        }

        /// <summary>
        /// Called for every keystroke and once by the timer; the result is ignored because
        /// isValidNumber updates the controls itself.
        /// </summary>
        private void txtBarcodeNumber_TextChanged(object sender, System.EventArgs e)
        {
            isValidNumber();
        }

        private void FormInputBox_Load(object sender, System.EventArgs e)
        {
            // A missing key keeps the designer position; stored values are cast straight to int,
            // matching the int values saved on closing.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ELO Digital\SWXBarcodeLib\InputBox");
            if (key != null)
            {
                this.Top = (int)key.GetValue("Top", this.Top);
                this.Left = (int)key.GetValue("Left", this.Left);
                key.Close();
            }
        }

        /// <summary>
        /// Setting the text fires TextChanged, so validation runs immediately.
        /// </summary>
        public string BarcodeNumber
        {
            get { return txtBarcodeNumber.Text; }
            set { txtBarcodeNumber.Text = value; }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the timer, so disposing it stops the timer as well.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.panelMain = new System.Windows.Forms.Panel();
            this.lblBarcodeEnter = new System.Windows.Forms.Label();
            this.txtBarcodeNumber = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tmrCheck = new System.Windows.Forms.Timer(this.components);
            this.lblErrorDisplay = new System.Windows.Forms.Label();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdOK
            // 
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOK.Enabled = false;
            this.cmdOK.Location = new System.Drawing.Point(127, 172);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(91, 26);
            this.cmdOK.TabIndex = 2;
            this.cmdOK.Text = "&OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(224, 172);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(91, 26);
            this.cmdCancel.TabIndex = 3;
            this.cmdCancel.Text = "&Abbrechen";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // panelMain
            // 
            this.panelMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.panelMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMain.Controls.Add(this.lblErrorDisplay);
            this.panelMain.Controls.Add(this.label1);
            this.panelMain.Controls.Add(this.txtBarcodeNumber);
            this.panelMain.Controls.Add(this.lblBarcodeEnter);
            this.panelMain.Location = new System.Drawing.Point(11, 11);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(305, 155);
            this.panelMain.TabIndex = 0;
            // 
            // lblBarcodeEnter
            // 
            this.lblBarcodeEnter.AutoSize = true;
            this.lblBarcodeEnter.Location = new System.Drawing.Point(10, 13);
            this.lblBarcodeEnter.Name = "lblBarcodeEnter";
            this.lblBarcodeEnter.Size = new System.Drawing.Size(276, 13);
            this.lblBarcodeEnter.TabIndex = 0;
            this.lblBarcodeEnter.Text = "Geben Sie den Barcode zum angezeigten Dokument ein:";
            // 
            // txtBarcodeNumber
            // 
            this.txtBarcodeNumber.Location = new System.Drawing.Point(13, 41);
            this.txtBarcodeNumber.Name = "txtBarcodeNumber";
            this.txtBarcodeNumber.Size = new System.Drawing.Size(193, 20);
            this.txtBarcodeNumber.TabIndex = 1;
            this.txtBarcodeNumber.TextChanged += new System.EventHandler(this.txtBarcodeNumber_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 113);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(276, 30);
            this.label1.TabIndex = 2;
            this.label1.Text = "Anmerkung: wird kein Barcode eingegeben so bleibt das Dokument in der Postbox ste" +
                "hen";
            // 
            // tmrCheck
            // 
            this.tmrCheck.Enabled = true;
            this.tmrCheck.Interval = 50;
            this.tmrCheck.Tick += new System.EventHandler(this.tmrCheck_Tick);
            // 
            // lblErrorDisplay
            // 
            this.lblErrorDisplay.AutoSize = true;
            this.lblErrorDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorDisplay.Location = new System.Drawing.Point(10, 74);
            this.lblErrorDisplay.Name = "lblErrorDisplay";
            this.lblErrorDisplay.Size = new System.Drawing.Size(135, 13);
            this.lblErrorDisplay.TabIndex = 3;
            this.lblErrorDisplay.Text = "Keine gültige Eingabe!";
            // 
            // FormInputBox
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(327, 205);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInputBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Barcodeeingabe";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormInputBox_Load);
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
