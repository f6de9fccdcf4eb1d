/*
 * Shows the login, password and server address produced by registration in a read-only box and
 * lets the user save them to a desktop text file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Biometric.Back.Helpers;

namespace Biometric.Back.Registration

{
    public class InfoLoginPassword : Form
    {
        private string _login;
        private string _password;
        private string _serverAddress;

        private Button SaveToFileButton;
        private Label RegistrationStatusInfo;
        private TextBox LoginAndPasswordShowBox;
        private Label Message;


        public InfoLoginPassword(string login, string password, string serverAddress)
        {
            InitializeComponent(login,password, serverAddress);
        }

        private void InfoLoginPassword_Load(object sender, EventArgs e)
        {
        }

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
        /// Stores the three values for SaveSettings and builds the controls; the window icon is
        /// loaded from the ExtraSettingsBox resources.
        /// </summary>
        private void InitializeComponent(string login, string password, string serverAddress)
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtraSettings.ExtraSettingsBox));
            _login = login;
            _password = password;
            _serverAddress = serverAddress;
            this.SaveToFileButton = new System.Windows.Forms.Button();
            this.RegistrationStatusInfo = new System.Windows.Forms.Label();
            this.LoginAndPasswordShowBox = new System.Windows.Forms.TextBox();
            this.Message = new System.Windows.Forms.Label();

            this.SuspendLayout();
            // 
            // SaveToFileButton
            // 
            this.SaveToFileButton.Location = new System.Drawing.Point(118, 283);
            this.SaveToFileButton.Name = "SaveToFileButton";
            this.SaveToFileButton.Size = new System.Drawing.Size(129, 34);
            this.SaveToFileButton.TabIndex = 0;
            this.SaveToFileButton.Text = Biometric.Back.Properties.Resources.Save;
            this.SaveToFileButton.UseVisualStyleBackColor = true;
            this.SaveToFileButton.Click += SaveSettings;
            // 
            // RegistrationStatusInfo
            // 
            this.RegistrationStatusInfo.AutoSize = true;
            this.RegistrationStatusInfo.Location = new System.Drawing.Point(20, 24);
            this.RegistrationStatusInfo.Name = "RegistrationStatusInfo";
            this.RegistrationStatusInfo.Size = new System.Drawing.Size(51, 20);
            this.RegistrationStatusInfo.TabIndex = 1;
            this.RegistrationStatusInfo.Text = Biometric.Back.Properties.Resources.ServerRegSuccessfully;
            // 
            // LoginAndPasswordShowBox
            // 
            this.LoginAndPasswordShowBox.Location = new System.Drawing.Point(58, 100);
            this.LoginAndPasswordShowBox.Multiline = true;
            this.LoginAndPasswordShowBox.Name = "LoginAndPasswordShowBox";
            this.LoginAndPasswordShowBox.ReadOnly = true;
            this.LoginAndPasswordShowBox.Size = new System.Drawing.Size(254, 160);
            this.LoginAndPasswordShowBox.TabIndex = 2;
            this.LoginAndPasswordShowBox.Text = "Login: " + login + "\r\nPassword: " + password + "\r\nServer: " + serverAddress;
            // 
            // message
            // 
            this.Message.AutoSize = true;
            this.Message.Location = new System.Drawing.Point(20, 58);
            this.Message.Name = "Message";
            this.Message.Size = new System.Drawing.Size(51, 20);
            this.Message.TabIndex = 3;
            this.Message.Text = Biometric.Back.Properties.Resources.SaveLogin;
            // 
            // InfoLoginPassword
            // 
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 329);
            this.Controls.Add(this.Message);
            this.Controls.Add(this.LoginAndPasswordShowBox);
            this.Controls.Add(this.RegistrationStatusInfo);
            this.Controls.Add(this.SaveToFileButton);
            this.Name = "InfoLoginPassword";
            this.Text = Biometric.Back.Properties.Resources.ProductName;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Load += new System.EventHandler(this.InfoLoginPassword_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Writes the same three values to a file named after the server in the desktop folder,
        /// replacing any existing file; a failure is only logged and no message is shown.
        /// </summary>
        private void SaveSettings(object s, EventArgs a)
        {
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(path + @"\Login-"+Helper.GetServerName()+".txt");
                streamWriter.WriteLine("Login: " + _login + "\nPassword: " + _password + "\nServer: " + _serverAddress);
                streamWriter.Close();
                MessageBox.Show(Biometric.Back.Properties.Resources.SavedToDesktop, Properties.Resources.ProductName);
            }
            catch (Exception e)
            {
                NLogger.Log.Error($"[InfoLoginPassword:SaveSettingsToIiko] Error: {e}");
            }

        }

    }
}
