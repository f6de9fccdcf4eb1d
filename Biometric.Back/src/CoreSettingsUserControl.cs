/*
 * Shows and saves the plug-in's settings page: the constructor builds the controls, and UpdatePage
 * fills them from SettingsLoader or cuts the page down to the registration buttons when the server
 * is not registered. The two check buttons test the ACS login through Helper and the plug-in
 * account through entity lookups and IikoBiometricApiClient, then show the result through
 * ChangeConnectionStatus. Save validates the password, checks the ACS login again, builds a new
 * SettingsData with a SHA-1 password hash, logs the differences, stores it and reloads. Each
 * rebuild clears Controls, then calls InitializeComponent and then UpdatePage, so no control is
 * added twice.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Biometric.Back.iikoApi;
using Biometric.Back.Registration;
using Biometric.Back.Settings;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Policy;
using Biometric.Back.Properties;
using System.Windows.Markup;

namespace Biometric.Back
{
    /// <summary>
    /// Settings page for the plug-in. It fills the fields from stored settings, checks the ACS and
    /// iiko servers, and saves. An unregistered server sees only the registration buttons.
    /// </summary>
    public class CoreSettingsUserControl : UserControl
    {
        /// <summary>
        /// Result of the last check for one server. Both fields start Unknown and change only
        /// through the check buttons and Save.
        /// </summary>
        private enum ConnectionStatus
        {
            Unknown, //Неизвестно
            Ok, //Работоспособно
            Error //Нету соединения
        }
        private Label TimeControlSettingsHeader;
        private Label ConnectedToServer;
        private Label ConnectedToChainLabel;

        /// <summary>
        /// Set by FillCustomerData from Helper.GetIikoServerAddress. It is the default for the
        /// address box when no Chain is stored, and Save writes it to IikoServerAddress.
        /// </summary>
        private string serverUrl;
        private CheckBox UseAttendanceDurationLimitByWorkHours;
        private CheckBox CloseAttendancesAsOpened;
        private DateTimePicker WorkHoursEndTime;
        private TextBox LoginBox;
        private TextBox PasBox;
        private TextBox AttendanceToSendServerAddress;
        /// <summary>
        /// Set to true only in FillCustomerData, together with _prevSettings, and never set back to
        /// false. So when it is true, _prevSettings is not null, which lets Save and the check
        /// reuse the stored password hash.
        /// </summary>
        private bool _hasPrevSettings = false;
        /// <summary>
        /// The settings that were last loaded. They supply the stored front password hash when
        /// passIgnore is ticked, and they are the baseline GetSettingsChangedByUser compares
        /// against. A later fill that finds no settings leaves the old object here.
        /// </summary>
        private SettingsData _prevSettings = null;
        /// <summary>
        /// Refreshed at the start of every UpdatePage, so it follows the registration state after
        /// each dialog or save.
        /// </summary>
        private bool isServerReg = false;
        private Button SubmitButton;
        private Label OfficeSettingsTitle;
        private Label FrontSettingsTitle;
        private TextBox SyncMinutesCount;
        private TextBox RetryCount;
        private TextBox Threshold;
        private TextBox Password;
        private TextBox UserName;
        private Button NewServer;
        private Label label3;
        private Label LoginTitle;
        private Label PasswordTitle;
        private Label AttendanceAddressTitle;
        private Label ThresholdTitle;
        private Label NumberOfAttemptsTitle;
        private Label SynchronizationTimeoutTitle;
        private Label UserNameTitle;
        private Label PaswordTitle;
        private CheckBox passIgnore;
        private Label StripLine1;
        private Label StripLine2;
        private Label IsConnectedToChain;
        private Label ServerNotRegistrdTitle;
        private Button AddChain;
        private Button ConnectToChainButton;
        private Button button2;
        private Label IikoServerConnectionStatus;
        private Button IikoServerConnectionButton;
        private Label IikoServerConnectionStatusLabel;
        private Label IikoServerConnectionCheck;
        /// <summary>
        /// Neither field is reset by InitializeComponent, so a rebuilt page shows the Unknown label
        /// text while these fields keep the last result.
        /// </summary>
        private ConnectionStatus iikoConnectionStatus = ConnectionStatus.Unknown;
        private ConnectionStatus acsConnectionStatus = ConnectionStatus.Unknown;
        private Label ServerUrlExample;
        private Label AcsServerConnectionCheck;
        private Label AcsServerConnectionStatus;
        private Label AcsServerConnectionStatusLabel;
        private Button ACSServerConnectionButton;
        private CheckBox CloseConflictAttendances;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first, because UpdatePage writes into the controls it
        /// creates.
        /// </summary>
        public CoreSettingsUserControl()
        {
            NLogger.Log.Debug("InitializeComponent: Start CoreSettingsUserControl");
            InitializeComponent();
            UpdatePage();
        }

        /// <summary>
        /// Runs after every InitializeComponent call: from the constructor, after either dialog,
        /// and after Save. It depends on the control fields being the fresh instances.
        /// </summary>
        void UpdatePage()
        {
            isServerReg = Helper.IsServerRegistred();
            // Settings must be loaded before FillCustomerData reads
            // SettingsLoader.Instance.Settings.
            SettingsLoader.Instance.LoadSettings();
            try
            {
                // If the organization lookup throws, the error is only logged, the chain count
                // check is skipped and the page still loads. The server label then keeps its
                // default text.
                Organization organization = Helper.GetOrgInfo();
                ConnectedToServer.Text = Resources.InBioServer + "  " + organization.Title;
                // More than one organization means this server already belongs to a chain, so the
                // connect button is hidden.
                if (Helper.GetOrganizationsCount() > 1)
                {
                    IsConnectedToChain.Text = Resources.ConnectedToChain;
                    IsConnectedToChain.ForeColor = System.Drawing.Color.Green;
                    ConnectToChainButton.Hide();
                }
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"{ex}");
            }
            if (isServerReg == false)
            {
                // An unregistered server keeps only the registration and chain buttons.
                // FillCustomerData below still fills the detached fields.
                this.Controls.Clear();
                // InitializeComponent creates these three controls but never adds them, so they
                // show only on this path.
                this.Controls.Add(NewServer);
                this.Controls.Add(ServerNotRegistrdTitle);
                this.Controls.Add(AddChain);
            }
            FillCustomerData();
        }

        public void FillCustomerData()
        {
            try
            {
                // Read before anything else that can throw, so the catch below can still put the
                // address into the box. If this call throws, serverUrl keeps its earlier value,
                // which is null on the first fill.
                serverUrl = Helper.GetIikoServerAddress();
                var settings = SettingsLoader.Instance.Settings;
                if (settings != null)
                {
                    // Assigning Checked raises checkBox1_CheckedChanged, which disables the front
                    // password box. With prior settings the stored hash is reused unless the user
                    // unticks this.
                    passIgnore.Checked = true;
                    _hasPrevSettings = true;
                    _prevSettings = settings;
                }
                // With no loaded settings, _prevSettings is still null and this line throws. The
                // catch below then fills the defaults.
                UserName.Text = _prevSettings.UserName != null ? _prevSettings.UserName : "admin";
                AttendanceToSendServerAddress.Text = _prevSettings.Chain != null ? _prevSettings.Chain : serverUrl;
                LoginBox.Text = _prevSettings.Login != null ? _prevSettings.Login : "login";
                PasBox.Text = _prevSettings.Pas != null ? _prevSettings.Pas : "***";
                // A stored zero counts as unset. SyncMinutesCount 0 shows 300, RetryCount 0 shows
                // 5 and Threshold 0 shows 65, while a stored 120 shows 120.
                SyncMinutesCount.Text = _prevSettings.SyncMinutesCount.ToString() != "0" ? _prevSettings.SyncMinutesCount.ToString() : "300";
                RetryCount.Text = _prevSettings.RetryCount.ToString() != "0" ? _prevSettings.RetryCount.ToString() : "5";
                Threshold.Text = _prevSettings.Threshold.ToString() != "0" ? _prevSettings.Threshold.ToString() : "65";
                // InitializeComponent never disables this box, so Enabled is true and the line
                // copies TimeControlCheck: true gives ticked and false gives unticked.
                CloseConflictAttendances.Checked = _prevSettings.TimeControlCheck ? CloseConflictAttendances.Enabled : !CloseConflictAttendances.Enabled;
                // Setting Checked raises the toggle handler, which flips both visibilities. The
                // two Visible assignments must stay after it so they end up matching Checked.
                UseAttendanceDurationLimitByWorkHours.Checked = _prevSettings.UseAttendanceDurationLimitByWorkHours;
                CloseAttendancesAsOpened.Visible = UseAttendanceDurationLimitByWorkHours.Checked;
                CloseAttendancesAsOpened.Checked = _prevSettings.CloseAttendancesAsOpened;
                WorkHoursEndTime.Visible = UseAttendanceDurationLimitByWorkHours.Checked;
                // An end time equal to the default DateTime (year 1, midnight) counts as unset, so
                // the picker shows the current time.
                WorkHoursEndTime.Value = _prevSettings.WorkHoursEndTime != DateTime.Parse("01.01.0001 0:00:00") ? _prevSettings.WorkHoursEndTime : DateTime.Now;
            }
            catch (Exception ex)
            {
                // Only the text fields get defaults here. Checkboxes and the end time keep
                // whatever was set before the throw.
                NLogger.Log.Error($"InitializeComponent: FillCustomerData Error {ex}");
                UserName.Text = "admin";
                AttendanceToSendServerAddress.Text = serverUrl;
                LoginBox.Text = "login";
                PasBox.Text = "***";
                SyncMinutesCount.Text = "300";
                RetryCount.Text = "5";
                Threshold.Text = "65";
            }

        }
        /// <summary>
        /// Creates a new instance of every control and wires its handlers, replacing the old field
        /// references. It adds all of them to Controls except the registration buttons, the
        /// not-registered title and button2. Because it only adds, callers clear Controls first.
        /// The duration checkbox starts unticked while the end time picker and
        /// CloseAttendancesAsOpened start visible, which FillCustomerData then corrects.
        /// </summary>
        private void InitializeComponent()
        {
            this.LoginBox = new System.Windows.Forms.TextBox();
            this.PasBox = new System.Windows.Forms.TextBox();
            this.AttendanceToSendServerAddress = new System.Windows.Forms.TextBox();
            this.SubmitButton = new System.Windows.Forms.Button();
            this.OfficeSettingsTitle = new System.Windows.Forms.Label();
            this.FrontSettingsTitle = new System.Windows.Forms.Label();
            this.SyncMinutesCount = new System.Windows.Forms.TextBox();
            this.RetryCount = new System.Windows.Forms.TextBox();
            this.Threshold = new System.Windows.Forms.TextBox();
            this.Password = new System.Windows.Forms.TextBox();
            this.UserName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.LoginTitle = new System.Windows.Forms.Label();
            this.PasswordTitle = new System.Windows.Forms.Label();
            this.AttendanceAddressTitle = new System.Windows.Forms.Label();
            this.ThresholdTitle = new System.Windows.Forms.Label();
            this.NumberOfAttemptsTitle = new System.Windows.Forms.Label();
            this.SynchronizationTimeoutTitle = new System.Windows.Forms.Label();
            this.UserNameTitle = new System.Windows.Forms.Label();
            this.PaswordTitle = new System.Windows.Forms.Label();
            this.passIgnore = new System.Windows.Forms.CheckBox();
            this.StripLine1 = new System.Windows.Forms.Label();
            this.StripLine2 = new System.Windows.Forms.Label();
            this.ConnectToChainButton = new System.Windows.Forms.Button();
            this.CloseConflictAttendances = new System.Windows.Forms.CheckBox();
            this.TimeControlSettingsHeader = new System.Windows.Forms.Label();
            this.ConnectedToServer = new System.Windows.Forms.Label();
            this.ConnectedToChainLabel = new System.Windows.Forms.Label();
            this.NewServer = new System.Windows.Forms.Button();
            this.ServerNotRegistrdTitle = new System.Windows.Forms.Label();
            this.AddChain = new System.Windows.Forms.Button();
            this.IsConnectedToChain = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.IikoServerConnectionStatusLabel = new System.Windows.Forms.Label();
            this.IikoServerConnectionStatus = new System.Windows.Forms.Label();
            this.IikoServerConnectionCheck = new System.Windows.Forms.Label();
            this.IikoServerConnectionButton = new System.Windows.Forms.Button();
            this.ServerUrlExample = new System.Windows.Forms.Label();
            this.AcsServerConnectionStatusLabel = new System.Windows.Forms.Label();
            this.AcsServerConnectionStatus = new System.Windows.Forms.Label();
            this.AcsServerConnectionCheck = new System.Windows.Forms.Label();
            this.ACSServerConnectionButton = new System.Windows.Forms.Button();
            this.UseAttendanceDurationLimitByWorkHours = new System.Windows.Forms.CheckBox();
            this.WorkHoursEndTime = new System.Windows.Forms.DateTimePicker();
            this.CloseAttendancesAsOpened = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // LoginBox
            // 
            this.LoginBox.Location = new System.Drawing.Point(16, 67);
            this.LoginBox.Name = "LoginBox";
            this.LoginBox.Size = new System.Drawing.Size(254, 20);
            this.LoginBox.TabIndex = 1;
            // 
            // PasBox
            // 
            this.PasBox.Location = new System.Drawing.Point(16, 127);
            this.PasBox.Name = "PasBox";
            this.PasBox.PasswordChar = '*';
            this.PasBox.Size = new System.Drawing.Size(254, 20);
            this.PasBox.TabIndex = 2;
            // 
            // AttendanceToSendServerAddress
            // 
            this.AttendanceToSendServerAddress.Location = new System.Drawing.Point(540, 295);
            this.AttendanceToSendServerAddress.Name = "AttendanceToSendServerAddress";
            this.AttendanceToSendServerAddress.Size = new System.Drawing.Size(254, 20);
            this.AttendanceToSendServerAddress.TabIndex = 3;
            // 
            // SubmitButton
            // 
            this.SubmitButton.Location = new System.Drawing.Point(13, 295);
            this.SubmitButton.Name = "SubmitButton";
            this.SubmitButton.Size = new System.Drawing.Size(90, 28);
            this.SubmitButton.TabIndex = 4;
            this.SubmitButton.Text = global::Biometric.Back.Properties.Resources.Submit;
            this.SubmitButton.UseVisualStyleBackColor = true;
            this.SubmitButton.Click += new System.EventHandler(this.CheckApplyData);
            // 
            // OfficeSettingsTitle
            // 
            this.OfficeSettingsTitle.AutoSize = true;
            this.OfficeSettingsTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OfficeSettingsTitle.Location = new System.Drawing.Point(9, 9);
            this.OfficeSettingsTitle.Name = "OfficeSettingsTitle";
            this.OfficeSettingsTitle.Size = new System.Drawing.Size(111, 20);
            this.OfficeSettingsTitle.TabIndex = 13;
            this.OfficeSettingsTitle.Text = global::Biometric.Back.Properties.Resources.OfficeSettings;
            // 
            // FrontSettingsTitle
            // 
            this.FrontSettingsTitle.AutoSize = true;
            this.FrontSettingsTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FrontSettingsTitle.Location = new System.Drawing.Point(536, 9);
            this.FrontSettingsTitle.Name = "FrontSettingsTitle";
            this.FrontSettingsTitle.Size = new System.Drawing.Size(107, 20);
            this.FrontSettingsTitle.TabIndex = 14;
            this.FrontSettingsTitle.Text = global::Biometric.Back.Properties.Resources.FrontSettings;
            // 
            // SyncMinutesCount
            // 
            this.SyncMinutesCount.Location = new System.Drawing.Point(540, 169);
            this.SyncMinutesCount.Name = "SyncMinutesCount";
            this.SyncMinutesCount.Size = new System.Drawing.Size(254, 20);
            this.SyncMinutesCount.TabIndex = 7;
            // 
            // RetryCount
            // 
            this.RetryCount.Location = new System.Drawing.Point(540, 118);
            this.RetryCount.Name = "RetryCount";
            this.RetryCount.Size = new System.Drawing.Size(254, 20);
            this.RetryCount.TabIndex = 8;
            // 
            // Threshold
            // 
            this.Threshold.Location = new System.Drawing.Point(540, 67);
            this.Threshold.Name = "Threshold";
            this.Threshold.Size = new System.Drawing.Size(254, 20);
            this.Threshold.TabIndex = 9;
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(540, 422);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(254, 20);
            this.Password.TabIndex = 10;
            this.Password.TextChanged += new System.EventHandler(this.Password_TextChanged);
            // 
            // UserName
            // 
            this.UserName.Location = new System.Drawing.Point(540, 374);
            this.UserName.Name = "UserName";
            this.UserName.Size = new System.Drawing.Size(254, 20);
            this.UserName.TabIndex = 11;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(12, 117);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0, 20);
            this.label3.TabIndex = 15;
            // 
            // LoginTitle
            // 
            this.LoginTitle.AutoSize = true;
            this.LoginTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LoginTitle.Location = new System.Drawing.Point(13, 47);
            this.LoginTitle.Name = "LoginTitle";
            this.LoginTitle.Size = new System.Drawing.Size(40, 16);
            this.LoginTitle.TabIndex = 16;
            this.LoginTitle.Text = global::Biometric.Back.Properties.Resources.Login;
            // 
            // PasswordTitle
            // 
            this.PasswordTitle.AutoSize = true;
            this.PasswordTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordTitle.Location = new System.Drawing.Point(13, 106);
            this.PasswordTitle.Name = "PasswordTitle";
            this.PasswordTitle.Size = new System.Drawing.Size(67, 16);
            this.PasswordTitle.TabIndex = 17;
            this.PasswordTitle.Text = global::Biometric.Back.Properties.Resources.Password;
            // 
            // AttendanceAddressTitle
            // 
            this.AttendanceAddressTitle.AutoSize = true;
            this.AttendanceAddressTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AttendanceAddressTitle.Location = new System.Drawing.Point(537, 254);
            this.AttendanceAddressTitle.Name = "AttendanceAddressTitle";
            this.AttendanceAddressTitle.Size = new System.Drawing.Size(334, 16);
            this.AttendanceAddressTitle.TabIndex = 26;
            this.AttendanceAddressTitle.Text = global::Biometric.Back.Properties.Resources.Chain;
            // 
            // ThresholdTitle
            // 
            this.ThresholdTitle.AutoSize = true;
            this.ThresholdTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ThresholdTitle.Location = new System.Drawing.Point(536, 46);
            this.ThresholdTitle.Name = "ThresholdTitle";
            this.ThresholdTitle.Size = new System.Drawing.Size(68, 16);
            this.ThresholdTitle.TabIndex = 18;
            this.ThresholdTitle.Text = global::Biometric.Back.Properties.Resources.Threshold;
            // 
            // NumberOfAttemptsTitle
            // 
            this.NumberOfAttemptsTitle.AutoSize = true;
            this.NumberOfAttemptsTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NumberOfAttemptsTitle.Location = new System.Drawing.Point(536, 97);
            this.NumberOfAttemptsTitle.Name = "NumberOfAttemptsTitle";
            this.NumberOfAttemptsTitle.Size = new System.Drawing.Size(123, 16);
            this.NumberOfAttemptsTitle.TabIndex = 19;
            this.NumberOfAttemptsTitle.Text = global::Biometric.Back.Properties.Resources.NumberOfAttempts;
            // 
            // SynchronizationTimeoutTitle
            // 
            this.SynchronizationTimeoutTitle.AutoSize = true;
            this.SynchronizationTimeoutTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SynchronizationTimeoutTitle.Location = new System.Drawing.Point(536, 146);
            this.SynchronizationTimeoutTitle.Name = "SynchronizationTimeoutTitle";
            this.SynchronizationTimeoutTitle.Size = new System.Drawing.Size(185, 16);
            this.SynchronizationTimeoutTitle.TabIndex = 20;
            this.SynchronizationTimeoutTitle.Text = global::Biometric.Back.Properties.Resources.SynchronizationMinutesCount;
            // 
            // UserNameTitle
            // 
            this.UserNameTitle.AutoSize = true;
            this.UserNameTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UserNameTitle.Location = new System.Drawing.Point(537, 355);
            this.UserNameTitle.Name = "UserNameTitle";
            this.UserNameTitle.Size = new System.Drawing.Size(73, 16);
            this.UserNameTitle.TabIndex = 23;
            this.UserNameTitle.Text = global::Biometric.Back.Properties.Resources.UserName;
            // 
            // PaswordTitle
            // 
            this.PaswordTitle.AutoSize = true;
            this.PaswordTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PaswordTitle.Location = new System.Drawing.Point(537, 403);
            this.PaswordTitle.Name = "PaswordTitle";
            this.PaswordTitle.Size = new System.Drawing.Size(67, 16);
            this.PaswordTitle.TabIndex = 24;
            this.PaswordTitle.Text = global::Biometric.Back.Properties.Resources.Password;
            // 
            // passIgnore
            // 
            this.passIgnore.AccessibleName = "PassCheck";
            this.passIgnore.AutoSize = true;
            this.passIgnore.Location = new System.Drawing.Point(540, 448);
            this.passIgnore.Name = "passIgnore";
            this.passIgnore.Size = new System.Drawing.Size(104, 17);
            this.passIgnore.TabIndex = 25;
            this.passIgnore.Text = global::Biometric.Back.Properties.Resources.IgnorePassword;
            this.passIgnore.UseVisualStyleBackColor = true;
            this.passIgnore.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // StripLine1
            // 
            this.StripLine1.AutoSize = true;
            this.StripLine1.Location = new System.Drawing.Point(10, 171);
            this.StripLine1.Name = "StripLine1";
            this.StripLine1.Size = new System.Drawing.Size(343, 13);
            this.StripLine1.TabIndex = 30;
            this.StripLine1.Text = "________________________________________________________";
            // 
            // StripLine2
            // 
            this.StripLine2.AutoSize = true;
            this.StripLine2.Location = new System.Drawing.Point(10, 272);
            this.StripLine2.Name = "StripLine2";
            this.StripLine2.Size = new System.Drawing.Size(343, 13);
            this.StripLine2.TabIndex = 31;
            this.StripLine2.Text = "________________________________________________________";
            // 
            // ConnectToChainButton
            // 
            this.ConnectToChainButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.ConnectToChainButton.Location = new System.Drawing.Point(228, 231);
            this.ConnectToChainButton.Name = "ConnectToChainButton";
            this.ConnectToChainButton.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ConnectToChainButton.Size = new System.Drawing.Size(105, 29);
            this.ConnectToChainButton.TabIndex = 32;
            this.ConnectToChainButton.Text = global::Biometric.Back.Properties.Resources.Connect;
            this.ConnectToChainButton.UseVisualStyleBackColor = true;
            this.ConnectToChainButton.Click += new System.EventHandler(this.AddInChain);
            // 
            // CloseConflictAttendances
            // 
            this.CloseConflictAttendances.AccessibleName = "TimeControlCheck";
            this.CloseConflictAttendances.AutoSize = true;
            this.CloseConflictAttendances.Location = new System.Drawing.Point(540, 321);
            this.CloseConflictAttendances.Name = "CloseConflictAttendances";
            this.CloseConflictAttendances.Size = new System.Drawing.Size(356, 17);
            this.CloseConflictAttendances.TabIndex = 25;
            this.CloseConflictAttendances.Text = global::Biometric.Back.Properties.Resources.TimeControlCheckBox;
            this.CloseConflictAttendances.UseVisualStyleBackColor = true;
            // 
            // TimeControlSettingsHeader
            // 
            this.TimeControlSettingsHeader.AutoSize = true;
            this.TimeControlSettingsHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TimeControlSettingsHeader.Location = new System.Drawing.Point(536, 219);
            this.TimeControlSettingsHeader.Name = "TimeControlSettingsHeader";
            this.TimeControlSettingsHeader.Size = new System.Drawing.Size(157, 20);
            this.TimeControlSettingsHeader.TabIndex = 34;
            this.TimeControlSettingsHeader.Text = global::Biometric.Back.Properties.Resources.TimeSettings;
            // 
            // ConnectedToServer
            // 
            this.ConnectedToServer.AutoSize = true;
            this.ConnectedToServer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.ConnectedToServer.Location = new System.Drawing.Point(13, 197);
            this.ConnectedToServer.Name = "ConnectedToServer";
            this.ConnectedToServer.Size = new System.Drawing.Size(118, 15);
            this.ConnectedToServer.TabIndex = 35;
            this.ConnectedToServer.Text = global::Biometric.Back.Properties.Resources.InBioServer;
            // 
            // ConnectedToChainLabel
            // 
            this.ConnectedToChainLabel.AutoSize = true;
            this.ConnectedToChainLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.ConnectedToChainLabel.Location = new System.Drawing.Point(13, 240);
            this.ConnectedToChainLabel.Name = "ConnectedToChainLabel";
            this.ConnectedToChainLabel.Size = new System.Drawing.Size(115, 15);
            this.ConnectedToChainLabel.TabIndex = 36;
            this.ConnectedToChainLabel.Text = global::Biometric.Back.Properties.Resources.InBioChain;
            // 
            // NewServer
            // 
            this.NewServer.Location = new System.Drawing.Point(13, 50);
            this.NewServer.Name = "NewServer";
            this.NewServer.Size = new System.Drawing.Size(260, 48);
            this.NewServer.TabIndex = 28;
            this.NewServer.Text = global::Biometric.Back.Properties.Resources.ServerRegistration;
            this.NewServer.UseVisualStyleBackColor = true;
            this.NewServer.Click += new System.EventHandler(this.Reg);
            // 
            // ServerNotRegistrdTitle
            // 
            this.ServerNotRegistrdTitle.AutoSize = true;
            this.ServerNotRegistrdTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.ServerNotRegistrdTitle.Location = new System.Drawing.Point(13, 20);
            this.ServerNotRegistrdTitle.Name = "ServerNotRegistrdTitle";
            this.ServerNotRegistrdTitle.Size = new System.Drawing.Size(441, 20);
            this.ServerNotRegistrdTitle.TabIndex = 31;
            this.ServerNotRegistrdTitle.Text = global::Biometric.Back.Properties.Resources.ServerNotReg;
            // 
            // AddChain
            // 
            this.AddChain.Location = new System.Drawing.Point(13, 110);
            this.AddChain.Name = "AddChain";
            this.AddChain.Size = new System.Drawing.Size(260, 49);
            this.AddChain.TabIndex = 32;
            this.AddChain.Text = global::Biometric.Back.Properties.Resources.AddNewServerChain;
            this.AddChain.UseVisualStyleBackColor = true;
            this.AddChain.Click += new System.EventHandler(this.AddInChain);
            // 
            // IsConnectedToChain
            // 
            this.IsConnectedToChain.AutoSize = true;
            this.IsConnectedToChain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.75F);
            this.IsConnectedToChain.ForeColor = System.Drawing.Color.Red;
            this.IsConnectedToChain.Location = new System.Drawing.Point(134, 240);
            this.IsConnectedToChain.Name = "IsConnectedToChain";
            this.IsConnectedToChain.Size = new System.Drawing.Size(88, 15);
            this.IsConnectedToChain.TabIndex = 36;
            this.IsConnectedToChain.Text = global::Biometric.Back.Properties.Resources.NotConnectedToChain;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(0, 0);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 0;
            // 
            // IikoServerConnectionStatusLabel
            // 
            this.IikoServerConnectionStatusLabel.AutoSize = true;
            this.IikoServerConnectionStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IikoServerConnectionStatusLabel.Location = new System.Drawing.Point(800, 355);
            this.IikoServerConnectionStatusLabel.Name = "IikoServerConnectionStatusLabel";
            this.IikoServerConnectionStatusLabel.Size = new System.Drawing.Size(109, 15);
            this.IikoServerConnectionStatusLabel.TabIndex = 16;
            this.IikoServerConnectionStatusLabel.Text = global::Biometric.Back.Properties.Resources.ServerAddress;
            // 
            // IikoServerConnectionStatus
            // 
            this.IikoServerConnectionStatus.AutoSize = true;
            this.IikoServerConnectionStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IikoServerConnectionStatus.Location = new System.Drawing.Point(910, 375);
            this.IikoServerConnectionStatus.Name = "IikoServerConnectionStatus";
            this.IikoServerConnectionStatus.Size = new System.Drawing.Size(59, 15);
            this.IikoServerConnectionStatus.TabIndex = 16;
            this.IikoServerConnectionStatus.Text = global::Biometric.Back.Properties.Resources.ConnectionStatusUnknown;
            // 
            // IikoServerConnectionCheck
            // 
            this.IikoServerConnectionCheck.AutoSize = true;
            this.IikoServerConnectionCheck.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IikoServerConnectionCheck.Location = new System.Drawing.Point(800, 375);
            this.IikoServerConnectionCheck.Name = "IikoServerConnectionCheck";
            this.IikoServerConnectionCheck.Size = new System.Drawing.Size(104, 15);
            this.IikoServerConnectionCheck.TabIndex = 16;
            this.IikoServerConnectionCheck.Text = global::Biometric.Back.Properties.Resources.ConnectionStatus;
            // 
            // IikoServerConnectionButton
            // 
            this.IikoServerConnectionButton.Location = new System.Drawing.Point(803, 402);
            this.IikoServerConnectionButton.Name = "IikoServerConnectionButton";
            this.IikoServerConnectionButton.Size = new System.Drawing.Size(120, 40);
            this.IikoServerConnectionButton.TabIndex = 4;
            this.IikoServerConnectionButton.Text = Resources.CheckConnection;
            this.IikoServerConnectionButton.UseVisualStyleBackColor = true;
            this.IikoServerConnectionButton.Click += new System.EventHandler(this.CheckIikoServerConnection);
            // 
            // ServerUrlExample
            // 
            this.ServerUrlExample.AutoSize = true;
            this.ServerUrlExample.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ServerUrlExample.Location = new System.Drawing.Point(537, 272);
            this.ServerUrlExample.Name = "ServerUrlExample";
            this.ServerUrlExample.Size = new System.Drawing.Size(237, 15);
            this.ServerUrlExample.TabIndex = 26;
            this.ServerUrlExample.Text = global::Biometric.Back.Properties.Resources.ServerUrlExample;
            // 
            // AcsServerConnectionStatusLabel
            // 
            this.AcsServerConnectionStatusLabel.AutoSize = true;
            this.AcsServerConnectionStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcsServerConnectionStatusLabel.Location = new System.Drawing.Point(280, 48);
            this.AcsServerConnectionStatusLabel.Name = "AcsServerConnectionStatusLabel";
            this.AcsServerConnectionStatusLabel.Size = new System.Drawing.Size(167, 15);
            this.AcsServerConnectionStatusLabel.TabIndex = 16;
            this.AcsServerConnectionStatusLabel.Text = global::Biometric.Back.Properties.Resources.AcsServerConnectionStatusLabel;
            // 
            // AcsServerConnectionStatus
            // 
            this.AcsServerConnectionStatus.AutoSize = true;
            this.AcsServerConnectionStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcsServerConnectionStatus.Location = new System.Drawing.Point(390, 72);
            this.AcsServerConnectionStatus.Name = "AcsServerConnectionStatus";
            this.AcsServerConnectionStatus.Size = new System.Drawing.Size(59, 15);
            this.AcsServerConnectionStatus.TabIndex = 16;
            this.AcsServerConnectionStatus.Text = global::Biometric.Back.Properties.Resources.ConnectionStatusUnknown;
            // 
            // AcsServerConnectionCheck
            // 
            this.AcsServerConnectionCheck.AutoSize = true;
            this.AcsServerConnectionCheck.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcsServerConnectionCheck.Location = new System.Drawing.Point(280, 72);
            this.AcsServerConnectionCheck.Name = "AcsServerConnectionCheck";
            this.AcsServerConnectionCheck.Size = new System.Drawing.Size(104, 15);
            this.AcsServerConnectionCheck.TabIndex = 16;
            this.AcsServerConnectionCheck.Text = global::Biometric.Back.Properties.Resources.ConnectionStatus;
            // 
            // ACSServerConnectionButton
            // 
            this.ACSServerConnectionButton.Location = new System.Drawing.Point(283, 107);
            this.ACSServerConnectionButton.Name = "ACSServerConnectionButton";
            this.ACSServerConnectionButton.Size = new System.Drawing.Size(120, 40);
            this.ACSServerConnectionButton.TabIndex = 4;
            this.ACSServerConnectionButton.Text = global::Biometric.Back.Properties.Resources.CheckConnection;
            this.ACSServerConnectionButton.UseVisualStyleBackColor = true;
            this.ACSServerConnectionButton.Click += new System.EventHandler(this.CheckACSServerConnection);
            // 
            // UseAttendanceDurationLimitByWorkHours
            // 
            this.UseAttendanceDurationLimitByWorkHours.AccessibleName = "UseAttendanceDurationLimitByWorkHours";
            this.UseAttendanceDurationLimitByWorkHours.AutoSize = true;
            this.UseAttendanceDurationLimitByWorkHours.Location = new System.Drawing.Point(540, 478);
            this.UseAttendanceDurationLimitByWorkHours.Name = "UseAttendanceDurationLimitByWorkHours";
            this.UseAttendanceDurationLimitByWorkHours.Size = new System.Drawing.Size(145, 17);
            this.UseAttendanceDurationLimitByWorkHours.TabIndex = 25;
            this.UseAttendanceDurationLimitByWorkHours.Text = global::Biometric.Back.Properties.Resources.CloseAttendancesByWorkHours;
            this.UseAttendanceDurationLimitByWorkHours.UseVisualStyleBackColor = true;
            this.UseAttendanceDurationLimitByWorkHours.CheckedChanged += new System.EventHandler(this.UseAttendanceDurationLimitByWorkHours_CheckedChanged_1);
            // 
            // WorkHoursEndTime
            // 
            this.WorkHoursEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.WorkHoursEndTime.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.WorkHoursEndTime.Location = new System.Drawing.Point(540, 532);
            this.WorkHoursEndTime.Name = "WorkHoursEndTime";
            this.WorkHoursEndTime.ShowUpDown = true;
            this.WorkHoursEndTime.Size = new System.Drawing.Size(74, 20);
            this.WorkHoursEndTime.TabIndex = 10;
            // 
            // CloseAttendancesAsOpened
            // 
            this.CloseAttendancesAsOpened.AutoSize = true;
            this.CloseAttendancesAsOpened.Location = new System.Drawing.Point(539, 509);
            this.CloseAttendancesAsOpened.Name = "CloseAttendancesAsOpened";
            this.CloseAttendancesAsOpened.Size = new System.Drawing.Size(140, 17);
            this.CloseAttendancesAsOpened.TabIndex = 37;
            this.CloseAttendancesAsOpened.Text = global::Biometric.Back.Properties.Resources.CloseAttendancesAsOpened;
            this.CloseAttendancesAsOpened.UseVisualStyleBackColor = true;
            this.CloseAttendancesAsOpened.CheckedChanged += new System.EventHandler(this.CloseAttendancesAsOpened_CheckedChanged);
            // 
            // CoreSettingsUserControl
            // 
            this.Controls.Add(this.CloseAttendancesAsOpened);
            this.Controls.Add(this.IsConnectedToChain);
            this.Controls.Add(this.ConnectedToChainLabel);
            this.Controls.Add(this.ConnectedToServer);
            this.Controls.Add(this.TimeControlSettingsHeader);
            this.Controls.Add(this.ConnectToChainButton);
            this.Controls.Add(this.StripLine2);
            this.Controls.Add(this.StripLine1);
            this.Controls.Add(this.passIgnore);
            this.Controls.Add(this.PaswordTitle);
            this.Controls.Add(this.UserNameTitle);
            this.Controls.Add(this.AttendanceAddressTitle);
            this.Controls.Add(this.SynchronizationTimeoutTitle);
            this.Controls.Add(this.NumberOfAttemptsTitle);
            this.Controls.Add(this.ThresholdTitle);
            this.Controls.Add(this.PasswordTitle);
            this.Controls.Add(this.LoginTitle);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.UserName);
            this.Controls.Add(this.SyncMinutesCount);
            this.Controls.Add(this.RetryCount);
            this.Controls.Add(this.FrontSettingsTitle);
            this.Controls.Add(this.Threshold);
            this.Controls.Add(this.OfficeSettingsTitle);
            this.Controls.Add(this.SubmitButton);
            this.Controls.Add(this.AttendanceToSendServerAddress);
            this.Controls.Add(this.PasBox);
            this.Controls.Add(this.LoginBox);
            this.Controls.Add(this.CloseConflictAttendances);
            this.Controls.Add(this.ACSServerConnectionButton);
            this.Controls.Add(this.AcsServerConnectionCheck);
            this.Controls.Add(this.AcsServerConnectionStatus);
            this.Controls.Add(this.AcsServerConnectionStatusLabel);
            this.Controls.Add(this.IikoServerConnectionStatusLabel);
            this.Controls.Add(this.IikoServerConnectionStatus);
            this.Controls.Add(this.IikoServerConnectionCheck);
            this.Controls.Add(this.IikoServerConnectionButton);
            this.Controls.Add(this.ServerUrlExample);
            this.Controls.Add(this.UseAttendanceDurationLimitByWorkHours);
            this.Controls.Add(this.WorkHoursEndTime);
            this.Name = "CoreSettingsUserControl";
            this.Size = new System.Drawing.Size(1448, 815);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Wired to both ConnectToChainButton on the full page and AddChain on the unregistered
        /// page, so it runs from either layout.
        /// </summary>
        private void AddInChain(object s, EventArgs a)
        {
            var chainForRegServersInputBox = new ChainForRegServersInputBox();
            // ShowDialog blocks until the dialog closes, and its result is not read. The page is
            // rebuilt whether the dialog was confirmed or cancelled.
            chainForRegServersInputBox.ShowDialog();
            // Clearing first keeps InitializeComponent from adding a second set of controls. It
            // recreates every field, so UpdatePage refills them.
            this.Controls.Clear();
            NewServer.Hide();
            ServerNotRegistrdTitle.Hide();
            AddChain.Hide();
            InitializeComponent();
            UpdatePage();
        }

        /// <summary>
        /// After the dialog the page is rebuilt from scratch, and UpdatePage reads the registration
        /// flag again.
        /// </summary>
        private void Reg(object s, EventArgs a)
        {
            var regInputBox = new RegInputBox();
            // As in AddInChain, the dialog result is ignored and the rebuild always follows.
            regInputBox.ShowDialog();
            // Controls is not cleared on this path. The old registration controls stay in the
            // collection next to the new set InitializeComponent adds, and hiding them keeps them
            // off the rebuilt page once the server is registered.
            NewServer.Hide();
            ServerNotRegistrdTitle.Hide();
            AddChain.Hide();
            isServerReg = Helper.IsServerRegistred();
            InitializeComponent();
            UpdatePage();
        }

        /// <summary>
        /// Tests the login and password typed in the boxes, not the saved ones, so a user can try
        /// credentials before saving.
        /// </summary>
        private void CheckACSServerConnection(object s, EventArgs e)
        {
            try
            {
                // An OK status marks the label green. Any other status, or an exception, marks it
                // red.
                var status = Helper.GetServerConnectionStatus(LoginBox.Text, PasBox.Text);
                if (status == HttpStatusCode.OK)
                {
                    acsConnectionStatus = ConnectionStatus.Ok;
                    ChangeConnectionStatus(AcsServerConnectionStatus, acsConnectionStatus);
                    MessageBox.Show(Resources.AcsConnectionSuccessful, Resources.ProductName);
                    return;
                }
                acsConnectionStatus = ConnectionStatus.Error;
                ChangeConnectionStatus(AcsServerConnectionStatus, acsConnectionStatus);
                // A non-OK status other than 404, 401 or 403, such as 500, sets Error but shows no
                // message.
                if (status == HttpStatusCode.NotFound)
                {
                    MessageBox.Show(Resources.CheckInternetConnection, Resources.ProductName);
                    return;
                }
                if (status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden)
                {
                    MessageBox.Show(Resources.AcsAuthorizationError, Resources.ProductName);
                    return;
                }
            }
            catch (Exception ex_)
            {
                acsConnectionStatus = ConnectionStatus.Error;
                ChangeConnectionStatus(AcsServerConnectionStatus, acsConnectionStatus);
                MessageBox.Show(Resources.CheckInternetConnection, Resources.ProductName);
                NLogger.Log.Error(ex_);
            }
        }

        /// <summary>
        /// Has two catch levels. The inner one maps a WebException's HTTP status to a message. The
        /// outer one takes every other exception, including null lookups, as a generic error.
        /// </summary>
        private void CheckIikoServerConnection(object s, EventArgs e)
        {
            try
            {
                try
                {
                    NLogger.Log.Info("Trying to check connection with iiko server");
                    var iikoApi = new IikoBiometricApiClient();
                    // Both lookups run before any check, so an exception from the entity manager
                    // goes straight to the outer catch.
                    var admin = EntityManager.INSTANCE.GetAll<User>(x => x.LoginName == "admin").FirstOrDefault();
                    var pluginAccount = EntityManager.INSTANCE.GetAll<User>(x => x.LoginName == UserName.Text && !x.Deleted).FirstOrDefault();
                    // The check targets the address typed in the box. Save stores that same text
                    // as Chain.
                    var url = AttendanceToSendServerAddress.Text;
  
                    string passwordSha1;
                    // Checks run in this order: server address, account exists and is not deleted,
                    // role, password. Each failure marks the label and stops.
                    if (!Helper.CheckServerIiko(url))
                    {
                        iikoConnectionStatus = ConnectionStatus.Error;
                        ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);
                        NLogger.Log.Error("Wrong iiko server url: " + url);
                        MessageBox.Show(Resources.IikoServerError, Resources.ProductName);
                        return;
                    }
                    if (pluginAccount == null)
                    {
                        iikoConnectionStatus = ConnectionStatus.Error;
                        ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);
                        NLogger.Log.Error("User with login " + UserName.Text + " not found!");
                        MessageBox.Show(Resources.IikoAuthorizationFailed, Resources.ProductName);
                        return;
                    }
                    NLogger.Log.Info($"User: {pluginAccount.LoginName} Is admin: {pluginAccount.IsAdministrator} Role: {pluginAccount.Role}");
                    // Role names are compared by their local names, so a role matches only if
                    // NameLocal is exactly equal on both users.
                    var pluginUserRoles = new List<string>();
                    foreach (Role role in pluginAccount.Roles)
                        pluginUserRoles.Add(role.NameLocal);
                    // The plug-in account must hold the main role of the "admin" user. That lookup
                    // ignores Deleted. If no such user exists this throws and ends in the outer
                    // catch.
                    if (!pluginUserRoles.Contains(admin.MainRole.NameLocal))
                    {
                        iikoConnectionStatus = ConnectionStatus.Error;
                        ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);
                        NLogger.Log.Error("Permission Denied: admin role not found");
                        MessageBox.Show(Resources.IikoPermissionDenied, Resources.ProductName);
                        return;
                    }
                    if (!passIgnore.Checked)
                    {
                        // Characters outside ASCII become '?' before hashing. The hash is
                        // lowercase hex with no dashes, 40 characters, so "abc" gives
                        // a9993e364706816aba3e25717850c26c9cd0d89d. CheckApplyData stores the same
                        // form, so both must change together.
                        var sourcePass = Encoding.ASCII.GetBytes(Password.Text);
                        SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                        passwordSha1 = BitConverter.ToString(sha1.ComputeHash(sourcePass)).Replace("-", "").ToLower();
                    }
                    else
                    {
                        // This reuses the hash saved last time. With no prior settings it throws
                        // and ends in the outer catch.
                        passwordSha1 = _prevSettings.Password;
                    }

                    // Sends the account's stored LoginName, not the raw text of the UserName box.
                    // The earlier lookup matched the two only through LoginName equality.
                    var status = iikoApi.CheckCanUserAuth(url, pluginAccount.LoginName, passwordSha1);
                    if (status == HttpStatusCode.OK)
                    {
                        iikoConnectionStatus = ConnectionStatus.Ok;
                        ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);
                        NLogger.Log.Info("Authorization in iiko was completed successfully");
                        MessageBox.Show(Resources.IikoAuthorizationSuccessful, Resources.ProductName);
                        return;
                    }
                    // Any other status leaves the status label unchanged and shows the raw code.
                    NLogger.Log.Info($"Status code {status}");
                    MessageBox.Show($"Status code {status}", Resources.ProductName);
                }
                catch (WebException ex)
                {
                    // Any WebException marks the label red before its status is looked at, so each
                    // branch below only picks the message.
                    iikoConnectionStatus = ConnectionStatus.Error;
                    ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);
                    // Response is null when no HTTP answer arrived at all, for example when the
                    // host could not be reached.
                    var httpWebResponse = (HttpWebResponse)ex.Response;
                    if (httpWebResponse == null)
                    {
                        NLogger.Log.Error($"Error reading the response. _check the server address and network connection. {ex}");
                        MessageBox.Show(Resources.CheckInternetConnection, Resources.ProductName);
                        return;
                    }
                    var status = httpWebResponse.StatusCode;
                    if (status == HttpStatusCode.NotFound)
                    {
                        MessageBox.Show(Resources.CheckInternetConnection, Resources.ProductName);
                        return;
                    }
                    if (status == System.Net.HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden)
                    {
                        MessageBox.Show(Resources.IikoAuthorizationFailed, Resources.ProductName);
                        return;
                    }
                    // A 405 from the iiko server is reported as missing permissions, not as a
                    // network fault.
                    if(status == HttpStatusCode.MethodNotAllowed)
                    {
                        NLogger.Log.Error("Permission Denied: Request not processed");
                        MessageBox.Show(Resources.IikoPermissionDenied, Resources.ProductName);
                        return;
                    }
                    // Statuses not handled above, for example 500, end here with the exception's
                    // message shown to the user.
                    NLogger.Log.Error($"Unknown network error: {ex}");
                    MessageBox.Show("Unknown network error: " + ex.Message, Resources.ProductName);
                }
            }
            catch (Exception ex_)
            {
                // Reached when the admin user or _prevSettings is missing, or when any other
                // non-web error occurs. The same generic message covers all of these.
                iikoConnectionStatus = ConnectionStatus.Error;
                ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);
                NLogger.Log.Error(ex_);
                MessageBox.Show("Unknown error: " + Resources.CheckInternetConnection, Resources.ProductName);
            }
        }


        /// <summary>
        /// The Save handler. Each failed guard returns before anything is built or rebuilt. After
        /// the guards, the page is always rebuilt and the duration service restarted, even if
        /// building or saving throws.
        /// </summary>
        private void CheckApplyData(object s, EventArgs e)
        {
            // && binds tighter than ||. Saving stops when the password is blank and not ignored,
            // or when ignoring is ticked but there is no stored hash to reuse.
            if (string.IsNullOrWhiteSpace(Password.Text) && !passIgnore.Checked || passIgnore.Checked && !_hasPrevSettings)
            {
                // Only the iiko label turns red here, and the ACS label keeps its last state.
                iikoConnectionStatus = ConnectionStatus.Error;
                ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);
                MessageBox.Show(Resources.PasswordFieldMustNotBeEmpty, Resources.ProductName);
                return;
            }
            // The iiko label turns Ok here from the local password check alone. Save sends no
            // request to the iiko server.
            iikoConnectionStatus = ConnectionStatus.Ok;
            ChangeConnectionStatus(IikoServerConnectionStatus, iikoConnectionStatus);

            // This call is outside both try blocks. If it throws, the exception leaves the handler
            // before anything is saved or the page is rebuilt.
            if (Helper.GetServerConnectionStatus(LoginBox.Text, PasBox.Text) != HttpStatusCode.OK)
            {
                acsConnectionStatus = ConnectionStatus.Error;
                ChangeConnectionStatus(AcsServerConnectionStatus, acsConnectionStatus);
                MessageBox.Show(Resources.AcsAuthorizationError, Resources.ProductName);
                return;
            }
            acsConnectionStatus = ConnectionStatus.Ok;
            ChangeConnectionStatus(AcsServerConnectionStatus, acsConnectionStatus);
            try
            {
                try
                {
                    // Built new on each save rather than copied from _prevSettings, so only the
                    // fields assigned below carry values from this page.
                    var settings = new SettingsData();
                    // Comes from the loader, not from any box on the page, so this page cannot
                    // change it.
                    settings.ServerAddress = SettingsLoader.Instance.ServerAddress;
                    settings.Login = LoginBox.Text;
                    settings.Pas = PasBox.Text;
                    // The token is requested with the new login and password before anything is
                    // saved. A failure here skips the save through the catch below.
                    settings.ServerToken = TokenStorage.GetToken(new BiometricApiClient(settings.ServerAddress, 30000, settings.Login, settings.Pas), settings.Login, settings.Pas);
                    // Same number as the one passed to the client above for the token request.
                    settings.Timeout = 30000;
                    settings.UserName = UserName.Text;
                    // Convert.ToInt32 throws on non-numeric or out-of-range text. The catch below
                    // shows the exception, and the page is still rebuilt.
                    settings.RetryCount = Convert.ToInt32(RetryCount.Text);
                    // A fixed value is written on every save. GetSettingsChangedByUser therefore
                    // logs a SentryKey change only when the stored value differs from this one.
                    settings.SentryKey = "https://<sentry-key>@sentry.example/<project-id>";
                    settings.SyncMinutesCount = Convert.ToInt32(SyncMinutesCount.Text);
                    settings.Threshold = Convert.ToInt32(Threshold.Text);
                    // The iiko address comes from serverUrl, read when the page was filled, not
                    // from the address box. The address box goes to Chain.
                    settings.IikoServerAddress = serverUrl;
                    settings.Chain = AttendanceToSendServerAddress.Text;
                    // The running assembly's version. It is stored and also printed in the change
                    // log header.
                    settings.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    settings.TimeControlCheck = CloseConflictAttendances.Checked;
                    settings.UseAttendanceDurationLimitByWorkHours = UseAttendanceDurationLimitByWorkHours.Checked;
                    settings.WorkHoursEndTime = WorkHoursEndTime.Value;
                    settings.CloseAttendancesAsOpened = CloseAttendancesAsOpened.Checked;
                    // Uses the same ASCII SHA-1 lowercase hex form as the iiko check. When
                    // passIgnore is ticked, the guard at the top has already ensured that
                    // _prevSettings exists.
                    if (!passIgnore.Checked)
                    {
                        var sourcePass = Encoding.ASCII.GetBytes(Password.Text);
                        SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                        settings.Password = BitConverter.ToString(sha1.ComputeHash(sourcePass)).Replace("-", "").ToLower();
                    }
                    else
                    {
                        settings.Password = _prevSettings.Password;
                    }
                    try
                    {
                        // GetSettingsChangedByUser returns an empty string, never null. RecentLog
                        // is therefore overwritten even when nothing changed.
                        var settingsChangesMessage = GetSettingsChangedByUser(settings);
                        if (settingsChangesMessage != null)
                        {
                            NLogger.Log.Info(settingsChangesMessage);
                            SettingsChanges.RecentLog = settingsChangesMessage;
                        }
                    }
                    catch (Exception ex_)
                    {
                        NLogger.Log.Error(ex_);
                    }
                    // Controls are cleared before saving so the InitializeComponent call below
                    // does not add them twice.
                    Controls.Clear();
                    // Both calls run only if nothing above threw, so a failed token request or a
                    // bad number leaves the stored settings untouched.
                    SettingsLoader.Instance.TrySaveSettingsToAcs(settings);
                    // Reloading first means FillCustomerData, during the rebuild below, shows what
                    // the loader now holds.
                    SettingsLoader.Instance.LoadSettings();
                }
                catch (Exception ex)
                {

                    // Shows the full exception text, including its type and stack trace, not only
                    // the message.
                    MessageBox.Show($"{ex}", Resources.ProductName);
                }
                // Blocks the UI thread for 200 ms on both the success and the failure path, before
                // the page is rebuilt.
                Thread.Sleep(200);
            }

            catch (Exception)
            {
            }
            // On the success path Controls is already empty. It is needed when an exception was
            // thrown before the earlier Clear, since the old controls would otherwise remain under
            // the new set.
            Controls.Clear();
            InitializeComponent();
            UpdatePage();
            // This runs after every save attempt, including one that threw.
            BiometricPlugin.LimitAttendanceDurationService.Start();
        }

        /// <summary>
        /// Builds a log entry for the fields that differ from the stored settings. Passwords are
        /// noted as changed without their values. Time-control and work-hour settings are not
        /// compared. It returns an empty string when nothing differs. It throws when _prevSettings
        /// or the current user is missing, and the caller catches that.
        /// </summary>
        private string GetSettingsChangedByUser(SettingsData newSettings)
        {
            // Collects one line for each differing field. For example, RetryCount 5 saved as 3
            // adds 'RetryCount' from '5' to '3'.
            StringBuilder changedMessage = new StringBuilder();
            if (_prevSettings.UserName != newSettings.UserName)
            {
                changedMessage.AppendLine($"'Username' from '" + _prevSettings.UserName + "' to '" + newSettings.UserName + "'");
            }
            if (_prevSettings.Chain != newSettings.Chain)
            {
                changedMessage.AppendLine($"'Address where attendance will be sent' from '" + _prevSettings.Chain + "' to '" + newSettings.Chain + "'");
            }
            if (_prevSettings.Login != newSettings.Login)
            {
                changedMessage.AppendLine($"'Office Login' from '" + _prevSettings.Login + "' to '" + newSettings.Login + "'");
            }
            // The office password value never appears in the log, only the fact that it changed.
            if (_prevSettings.Pas != newSettings.Pas)
            {
                changedMessage.AppendLine($"'Office Password' changed");
            }
            if (_prevSettings.SyncMinutesCount != newSettings.SyncMinutesCount)
            {
                changedMessage.AppendLine($"'SyncMinutesCount' from '{_prevSettings.SyncMinutesCount}' to '{newSettings.SyncMinutesCount}'");
            }
            if (_prevSettings.RetryCount != newSettings.RetryCount)
            {
                changedMessage.AppendLine($"'RetryCount' from '{_prevSettings.RetryCount}' to '{newSettings.RetryCount}'");
            }
            if (_prevSettings.SentryKey != newSettings.SentryKey)
            {
                changedMessage.AppendLine($"'SentryKey' changed");
            }
            if (_prevSettings.Threshold != newSettings.Threshold)
            {
                changedMessage.AppendLine($"'Threshold' from '{_prevSettings.Threshold}' to '{newSettings.Threshold}'");
            }
            // Compares hashes. With passIgnore ticked the stored hash is copied, so this line is
            // added only when a new password was typed and its hash differs.
            if (_prevSettings.Password != newSettings.Password)
            {
                changedMessage.AppendLine($"'Front Password' changed");
            }

            // The header lines are added only when at least one field differed, so an unchanged
            // save yields an empty string. Otherwise the result is the user line, the version
            // line, the field lines and a blank line.
            StringBuilder resultLog = new StringBuilder();
            if (changedMessage.Length > 0)
            {
                // Matches the current login against all users. If no user matches, currentUser is
                // null and the next line throws.
                var currentUser = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => u.LoginName == User.GetCurrentLogin());
                resultLog.AppendLine($"User '{currentUser.LoginName} {currentUser.NameLocal}' changed settings at {DateTime.Now}.");
                resultLog.AppendLine("Plugin version: " + newSettings.Version);
                resultLog.Append(changedMessage);
                resultLog.AppendLine();
            }
            return resultLog.ToString();
        }

        /// <summary>
        /// Shows Unknown in black, Ok in green and Error in red.
        /// </summary>
        private void ChangeConnectionStatus(Label label, ConnectionStatus connectionStatus)
        {
            switch (connectionStatus)
            {
                case ConnectionStatus.Unknown:
                    label.Text = Resources.ConnectionStatusUnknown;
                    label.ForeColor = System.Drawing.Color.Black;
                    break;
                case ConnectionStatus.Ok:
                    label.Text = Resources.ConnectionStatusOk;
                    label.ForeColor = System.Drawing.Color.Green;
                    break;
                case ConnectionStatus.Error:
                    label.Text = Resources.ConnectionStatusError;
                    label.ForeColor = System.Drawing.Color.Red;
                    break;
            }
        }

        /// <summary>
        /// This toggles Enabled instead of reading Checked. It relies on Password starting enabled
        /// and on each Checked change raising this once.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            Password.Enabled = !Password.Enabled;
        }

        private void Password_TextChanged(object sender, EventArgs e)
        {

        }

        private void FrontSettingsTitle_Click(object sender, EventArgs e)
        {

        }

        private void TimeControlSettingsHeader_Click(object sender, EventArgs e)
        {

        }

        private void ThresholdTitle_Click(object sender, EventArgs e)
        {

        }

        private void UseAttendanceDurationLimitByWorkHours_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Disposes the component container only on an explicit dispose and only when one exists.
        /// The base control is disposed in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This flips visibility instead of copying Checked. It stays in step only because
        /// FillCustomerData resets both Visible values after assigning Checked.
        /// </summary>
        private void UseAttendanceDurationLimitByWorkHours_CheckedChanged_1(object sender, EventArgs e)
        {
            WorkHoursEndTime.Visible = !WorkHoursEndTime.Visible;
            CloseAttendancesAsOpened.Visible = !CloseAttendancesAsOpened.Visible;
        }

        private void CloseAttendancesAsOpened_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}
