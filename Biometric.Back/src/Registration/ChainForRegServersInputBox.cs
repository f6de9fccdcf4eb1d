/*
 * Shows a form for the chain's biometric login and password and this server's POS login and
 * password. Submitting checks the biometric fields, derives the registration address, port and
 * name from this server through Helper, and saves everything through ChainLoader. It then asks
 * ChainLoader to add the server to the chain with the biometric credentials. Errors are logged and
 * shown in a message box, and the form closes afterwards either way, except on failed validation.
 */
using System;
using System.Windows.Forms;
using Biometric.Back.Helpers;

namespace Biometric.Back.Registration
{
    /// <summary>
    /// Takes the chain's biometric login and this server's POS login, keeps them as the chain
    /// registration data and adds this server to the chain.
    /// </summary>
    public class ChainForRegServersInputBox : Form
    {
        private readonly TextBox _login = new TextBox { Name = "Login" };
        private readonly TextBox _password = new TextBox { Name = "Password", PasswordChar = '*' };
        private readonly TextBox _iikoLogin = new TextBox { Name = "IikoLogin" };
        private readonly TextBox _iikoPassword = new TextBox { Name = "IikoPassword", PasswordChar = '*' };

        public ChainForRegServersInputBox()
        {
            Text = Properties.Resources.AddNewServerChain;
            StartPosition = FormStartPosition.CenterScreen;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.Add(new Label { Text = Properties.Resources.Login, AutoSize = true });
            panel.Controls.Add(_login);
            panel.Controls.Add(new Label { Text = Properties.Resources.Password, AutoSize = true });
            panel.Controls.Add(_password);
            panel.Controls.Add(new Label { Text = Properties.Resources.IikoLogin, AutoSize = true });
            panel.Controls.Add(_iikoLogin);
            panel.Controls.Add(new Label { Text = Properties.Resources.IikoPassword, AutoSize = true });
            panel.Controls.Add(_iikoPassword);
            var submit = new Button { Name = "Submit", Text = Properties.Resources.Submit };
            submit.Click += Submit;
            panel.Controls.Add(submit);
            Controls.Add(panel);
        }

        private void Submit(object sender, EventArgs e)
        {
            // Only the biometric login and password are required, and empty POS credentials are
            // saved as they are. A failed check keeps the form open for correction.
            if (string.IsNullOrWhiteSpace(_login.Text) || string.IsNullOrWhiteSpace(_password.Text))
            {
                MessageBox.Show(Properties.Resources.LoginError, Properties.Resources.ProductName);
                return;
            }
            try
            {
                var server = new Uri(Helper.GetIikoServerAddress());
                ChainLoader.SaveSettings(new ChainData
                {
                    ServerAddressReg = server.Scheme + "://" + server.Host,
                    PortReg = server.Port,
                    OrgNameReg = Helper.GetServerName(),
                    Company = Helper.GetServerName(),
                    LoginIikoReg = _iikoLogin.Text,
                    PasIikoReg = _iikoPassword.Text,
                    LoginReg = _login.Text,
                    PasReg = _password.Text
                });
                // Settings are saved before the chain call, so they remain stored when adding to
                // the chain fails.
                ChainLoader.AddInChain(_login.Text, _password.Text);
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[ChainForRegServersInputBox:Submit] Error: {ex}");
                MessageBox.Show(Properties.Resources.ErrorAddChainServer, Properties.Resources.ProductName);
            }
            // Closing happens after success and after a caught failure alike.
            Close();
        }
    }
}
