/*
 * Shows a small form for the old server's address and organisation number. Submitting saves them
 * through OldSettingsLoader and then starts the transfer of employees and fingerprints. Both steps
 * run inside one try, and the form closes either way.
 */
using System;
using System.Windows.Forms;

namespace Biometric.Back.OldSettings
{
    /// <summary>
    /// Takes the old server's address and organisation number, keeps them and moves the employees
    /// and fingerprints from the old server to the biometric server.
    /// </summary>
    public class OldConfigInputBox : Form
    {
        private readonly TextBox _server = new TextBox { Name = "Server", Width = 250 };
        /// <summary>
        /// NumericUpDown defaults to a maximum of 100 and a minimum of 0. Raising the maximum to
        /// int.MaxValue lets larger numbers in, and the int cast in Submit cannot overflow.
        /// </summary>
        private readonly NumericUpDown _number = new NumericUpDown { Name = "Number", Maximum = int.MaxValue };

        public OldConfigInputBox()
        {
            Text = Properties.Resources.TransferButton;
            StartPosition = FormStartPosition.CenterScreen;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.Add(new Label { Text = Properties.Resources.ServerAddress, AutoSize = true });
            panel.Controls.Add(_server);
            panel.Controls.Add(new Label { Text = Properties.Resources.OrgNumber, AutoSize = true });
            panel.Controls.Add(_number);
            var submit = new Button { Name = "Submit", Text = Properties.Resources.Submit };
            submit.Click += Submit;
            panel.Controls.Add(submit);
            Controls.Add(panel);
        }

        private void Submit(object sender, EventArgs e)
        {
            try
            {
                // Settings are saved before the transfer starts, so they remain stored even when
                // the transfer fails.
                OldSettingsLoader.SaveSettings(new OldSettingsData { NameServerBD = _server.Text, NumberBD = (int)_number.Value });
                OldSettingsLoader.GetEmployeesData();
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[OldConfigInputBox:Submit] Error: {ex}");
                MessageBox.Show(Properties.Resources.ErrorSend, Properties.Resources.ProductName);
            }
            // The form closes after both success and failure, and a failure shows only a generic
            // message.
            Close();
        }
    }
}
