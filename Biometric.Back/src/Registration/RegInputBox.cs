/*
 * Collects a login and password in a small Windows Forms dialog and passes them to
 * RegLoader.RegisterServer. InitializeComponent builds the labels, the two text boxes and the two
 * buttons, and wires Submit to CheckApplyData and Dismiss to Quit. CheckApplyData checks both
 * fields and runs registration. On success it shows the stored credentials in a modal
 * InfoLoginPassword dialog and then closes this form. A false result keeps the form open for
 * another try.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Biometric.Back.Settings;

namespace Biometric.Back.Registration
{
    /// <summary>
    /// Form that collects the login and password used to register this server and then shows the
    /// resulting credentials.
    /// </summary>
    public class RegInputBox : Form
    {
        private TextBox PasswordBox;
        private Button Submit;
        private Button Dismiss;
        private System.Windows.Forms.Label TitleLabel;
        private System.Windows.Forms.Label PasswordLabel;
        private TextBox LoginIikoReg;
        private System.Windows.Forms.Label LoginLabel;


        /// <summary>
        /// All controls and event wiring come from InitializeComponent, and nothing else is set up
        /// here.
        /// </summary>
        public RegInputBox()
        {
            InitializeComponent();
        }
 

        private void TextBox2_TextChanged(object sender, EventArgs e)
        {

        }

        private void Submit_Click(object sender, EventArgs e)
        {

        }

        private void Label1_Click(object sender, EventArgs e)
        {

        }

        private void Label9_Click(object sender, EventArgs e)
        {

        }

        private void Label4_Click(object sender, EventArgs e)
        {

        }

        private void TextBox3_TextChanged(object sender, EventArgs e)
        {

        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void label8_Click(object sender, EventArgs e)
        {

        }

        private void RegInputBox_Load(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// The designer container is disposed only when disposing is true, while the base Form
        /// dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The icon is read from the resources of ExtraSettings.ExtraSettingsBox rather than this
        /// form, so that resource set must keep its "$this.Icon" entry. Layout is suspended while
        /// the controls are built and resumed once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtraSettings.ExtraSettingsBox));
            this.PasswordBox = new System.Windows.Forms.TextBox();
            this.LoginIikoReg = new System.Windows.Forms.TextBox();
            this.Submit = new System.Windows.Forms.Button();
            this.Dismiss = new System.Windows.Forms.Button();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.LoginLabel = new System.Windows.Forms.Label();

            this.SuspendLayout();
            //
            // TitleLabel
            //
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.Location = new System.Drawing.Point(12, 12);
            this.TitleLabel.Name = "RegistrationStatusInfo";
            this.TitleLabel.Size = new System.Drawing.Size(280, 29);
            this.TitleLabel.TabIndex = 6;
            this.TitleLabel.Text = Biometric.Back.Properties.Resources.RegisteringNewServer;
            this.TitleLabel.Click += new System.EventHandler(this.Label1_Click);
            // 
            // LoginLabel
            // 
            this.LoginLabel.AutoSize = true;
            this.LoginLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LoginLabel.Location = new System.Drawing.Point(8, 38);
            this.LoginLabel.Name = "LoginLabel";
            this.LoginLabel.Size = new System.Drawing.Size(138, 25);
            this.LoginLabel.TabIndex = 0;
            this.LoginLabel.Text = Biometric.Back.Properties.Resources.IikoLogin;
            // 
            // LoginIikoReg
            // 
            this.LoginIikoReg.Location = new System.Drawing.Point(12, 62);
            this.LoginIikoReg.Name = "LoginIikoReg";
            this.LoginIikoReg.Size = new System.Drawing.Size(254, 26);
            this.LoginIikoReg.TabIndex = 28;


            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordLabel.Location = new System.Drawing.Point(8, 92);
            this.PasswordLabel.Name = "ConnectedToServer";
            this.PasswordLabel.Size = new System.Drawing.Size(181, 25);
            this.PasswordLabel.TabIndex = 3;
            this.PasswordLabel.Text = Biometric.Back.Properties.Resources.IikoPassword;
            // 
            // PasswordBox
            // 
            this.PasswordBox.Location = new System.Drawing.Point(12, 113);
            this.PasswordBox.Name = "PasswordBox";
            this.PasswordBox.Size = new System.Drawing.Size(254, 26);
            this.PasswordBox.TabIndex = 29;

            // 
            // submit
            // 
            this.Submit.Location = new System.Drawing.Point(28, 150);
            this.Submit.Name = "Submit";
            this.Submit.Size = new System.Drawing.Size(85, 23);
            this.Submit.TabIndex = 4;
            this.Submit.Text = Biometric.Back.Properties.Resources.Submit;
            this.Submit.UseVisualStyleBackColor = true;
            this.Submit.Click += CheckApplyData;
            // 
            // dismiss
            // 
            this.Dismiss.Location = new System.Drawing.Point(191, 150);
            this.Dismiss.Name = "Dismiss";
            this.Dismiss.Size = new System.Drawing.Size(85, 23);
            this.Dismiss.TabIndex = 5;
            this.Dismiss.Text = Biometric.Back.Properties.Resources.Dismiss;
            this.Dismiss.UseVisualStyleBackColor = true;
            this.Dismiss.Click += Quit;
            // 
            // RegInputBox
            // 
            this.ClientSize = new System.Drawing.Size(331, 190);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(this.LoginLabel);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.Dismiss);
            this.Controls.Add(this.Submit);
            this.Controls.Add(this.LoginIikoReg);
            this.Controls.Add(this.PasswordBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RegInputBox";
            this.Text = Biometric.Back.Properties.Resources.ProductName;
            this.Load += new System.EventHandler(this.RegInputBox_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Closes the form without checking or saving anything.
        /// </summary>
        private void Quit(object s, EventArgs a)
        {
            Close();
        }

        /// <summary>
        /// Both fields are required, and whitespace-only input counts as empty. On an empty field
        /// the form stays open so the user can correct it.
        /// </summary>
        private void CheckApplyData(object s, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LoginIikoReg.Text) || string.IsNullOrWhiteSpace(PasswordBox.Text))
            {
                MessageBox.Show(Properties.Resources.LoginError, Properties.Resources.ProductName);
            }
            else
            {
                try
                {
                    // An exception thrown by RegisterServer itself is also caught below, and in
                    // that case the form still closes.
                    bool registrationStatus = RegLoader.RegisterServer(LoginIikoReg.Text, PasswordBox.Text);

                    // Returning here skips Close, leaving the form open so the user can retry.
                    if (registrationStatus == false) return;

                    // The credentials shown are read from SettingsLoader after registration, not
                    // taken from the text entered in this form.
                    InfoLoginPassword infoLoginPassword = new InfoLoginPassword(SettingsLoader.Instance.Settings.Login, SettingsLoader.Instance.Settings.Pas, SettingsLoader.Instance.Settings.IikoServerAddress.ToString());
                    infoLoginPassword.ShowDialog();
                }
                catch (Exception exception)
                {
                    // Errors are logged and shown to the user, and the form still closes below:
                    // RegisterServer reports its own failures, so what reaches here came after it.
                    NLogger.Log.Error($"[RegInputBox:CheckApplyData] Error: {exception}");
                    MessageBox.Show(exception.Message, Properties.Resources.ProductName);
                }
                // Short pause before closing, reached after the info dialog closes or after an
                // error.
                Thread.Sleep(200);
                Close();

            }
        }
    }
}
