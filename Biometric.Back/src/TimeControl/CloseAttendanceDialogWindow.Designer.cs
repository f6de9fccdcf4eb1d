using System;
using System.Windows.Forms;
using Biometric.External.ExternalModels;
using Resto.Data;

namespace Biometric.Back.TimeControl
{
    public class CloseAttendanceDialogWindow : Form
    {
        private User _user;
        private DateTime _time;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.Button button1;
        private System.ComponentModel.IContainer components = null;
        public CloseAttendanceDialogWindow(User user, object date)
        {
            InitializeComponent(user, date);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent(User user, object date)
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtraSettings.ExtraSettingsBox));
            _user = user;
            _time = Convert.ToDateTime(date);
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            button1 = new System.Windows.Forms.Button();
            SuspendLayout();

            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // RegistrationStatusInfo
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(85, 35);
            label1.Name = "RegistrationStatusInfo";
            label1.Size = new System.Drawing.Size(308, 20);
            label1.TabIndex = 0;
            label1.Text = Properties.Resources.EnterTime;
            // 
            // Message
            // 
            label2.AutoSize = true;
            label2.ForeColor = System.Drawing.Color.Red;
            label2.Location = new System.Drawing.Point(30, 114);
            label2.Name = "Message";
            label2.Size = new System.Drawing.Size(481, 20);
            label2.TabIndex = 4;
            label2.Text = Properties.Resources.IncorrectTime;
            // 
            // dateTimePicker1
            // 
            dateTimePicker1.CustomFormat = "dd-MM-yyyy HH:mm";
            dateTimePicker1.Format = DateTimePickerFormat.Custom;
            dateTimePicker1.Location = new System.Drawing.Point(128, 75);
            dateTimePicker1.Name = "dateTimePicker1";
            dateTimePicker1.Size = new System.Drawing.Size(130, 26);
            dateTimePicker1.TabIndex = 1;
            dateTimePicker1.Value = DateTime.Now;
            // 
            // SaveToFileButton
            // 
            button1.Location = new System.Drawing.Point(110, 151);
            button1.Name = "SaveToFileButton";
            button1.Size = new System.Drawing.Size(163, 27);
            button1.TabIndex = 2;
            button1.Text = Properties.Resources.CloseAttendanceText;
            button1.UseVisualStyleBackColor = true;
            button1.Click += CloseAttendance;
            // 
            // TimeClose
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(385, 207);
            label2.Hide();
            Controls.Add(button1);
            Controls.Add(dateTimePicker1);
            Controls.Add(label1);
            Controls.Add(label2);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            Name = "TimeClose";
            Text = Properties.Resources.ProductName;
            ResumeLayout(false);
            PerformLayout();
        }

        private void CloseAttendance(object s, EventArgs a)
        {
            try
            {
                var date = dateTimePicker1.Value;
                if (date > _time)
                {
                    label2.Hide();
                    var client = new iikoApi.IikoBiometricApiClient();
                    NLogger.Log.Info(_user.NameLocal ?? "");
                    IikoAttendance attendanceFromCache = new IikoAttendance();
                    Cache.AttendanceCache.Instance.Cache.TryGetById(_user.Id, out var value);
                    attendanceFromCache = value.Item1;
                    string DateToString = date.ToString("O");
                    attendanceFromCache.DateTo = Convert.ToDateTime(DateToString);
                    if (value.Item2)
                    {
                        bool closed = client.CloseAttendance(attendanceFromCache, true);
                        NLogger.Log.Info($"Attendance was changed (closed: {closed})");
                        Cache.AttendanceCache.Instance.Cache.Delete(_user.Id);
                    }
                    else
                    {
                        bool closed = client.CreateAttendanceFinal(attendanceFromCache, true);
                        NLogger.Log.Info($"Attendance was created (closed: {closed})");
                        Cache.AttendanceCache.Instance.Cache.Delete(_user.Id);
                        if (!closed)
                        {
                            Cache.AttendanceToSendCache.Instance.Cache.Add(value);
                        }
                    }
                    Close();
                }
                label2.Show();
            }
            catch (Exception e)
            {
                NLogger.Log.Error(e);
                Close();
            }
        }
    }
}
