/*
 * Lists every attendance held in AttendanceCache as a row of employee name, start time and a
 * delete button, and lets each row be ended from the front. The constructor sizes the controls
 * from the primary screen dimensions and adds a header row. It then builds three controls per
 * cached entry, recording in _employeeIds which employee id belongs to which row index. That index
 * is stored in the row's delete button TabIndex, so BtnDelete_Click reads it back, sends the
 * attendance to the biometric API client and removes the cache entry on success. Errors in either
 * method are logged, not thrown.
 */
using Biometric.External.ExternalModels;
using Biometric.Front.Cache;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Biometric.Front.Properties;

namespace Biometric.Front.WPF
{ 
    public partial class OpenedAttendanceWPF : Window
    {
        /// <summary>
        /// Screen size is read once, when the window is created, in device-independent units; every
        /// size and margin below is a fraction of these two values.
        /// </summary>
        private int nWidth = (int)SystemParameters.PrimaryScreenWidth;
        private int nHieght = (int)SystemParameters.PrimaryScreenHeight;
        /// <summary>
        /// Maps row position (0, 1, 2, ...) to the employee id shown on that row; the same number
        /// goes into that row's delete button TabIndex, which is how the click handler finds the
        /// employee.
        /// </summary>
        private Dictionary<int, string> _employeeIds;

        public OpenedAttendanceWPF()
        {
            InitializeComponent();
            try
            {
                // Window size scales with the screen: on a 1920x1080 screen it comes out at about
                // 1198 by 575, the divisors used in the margin formulas below, so at that
                // resolution those margins equal their constants.
                this.Width = nWidth / 1.603;
                this.Height = nHieght / 1.878;

                LabelTitle.Width = nWidth / 1.603;
                LabelTitle.Height = nHieght / 18;
                LabelTitle.Margin = new Thickness(0, 0, 0, Math.Round((Height / 575.0) * 515));

                btnCancel.Width = nWidth / 10.322;
                btnCancel.Height = nHieght / 15.428;
                // Left margin round(Width / 1198 * 1012) puts the button near the right edge (1012
                // at Width 1198); the top margin subtracts the button's own height from the window
                // height to push it to the bottom.
                btnCancel.Margin = new Thickness(Math.Round((Width / 1198) * 1012), Math.Round(Height - btnCancel.Height + (Height / 519.9) * 3), 0, Math.Round((Height / 575) * -3));

                stackPanel.Width = nWidth / 1.888;
                stackPanel.Height = nHieght / 15.428;
                stackPanel.Margin = new Thickness(Math.Round((-Width / 1198) * 5), Math.Round(Height - stackPanel.Height + (Height / 575) * 3), Math.Round(Width - stackPanel.Width - ((-Width / 1198) * 3)), Math.Round((Height / 575) * -3));


                Topmost = true;

                btnCancel.Content = Properties.Resources.Cancel;
                LabelTitle.Content = Properties.Resources.OpenedAttendanceTitle;
                TextBox temp = new TextBox()
                {
                    Text = Properties.Resources.NameTitle,
                    Background = Brushes.LightGray,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    IsReadOnly = true,
                    FontSize = 18,
                };
                stackTitle.Children.Add(temp);
                stackTitle.Width = nWidth / 1.67;
                stackTitle.Margin = new Thickness(-10, 65, 0, Math.Round((Height / 575.0) * 435));
                stackTitle.Height = nHieght / 18;
                TextBox temp2 = new TextBox()
                {
                    Text = Properties.Resources.DateTitle,
                    Background = Brushes.LightGray,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    IsReadOnly = true,
                    FontSize = 18,
                };
                stackTitle.Children.Add(temp2);
                TextBox temp3 = new TextBox()
                {
                    Text = Properties.Resources.CloseBtnTitle,
                    Background = Brushes.LightGray,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    IsReadOnly = true,
                    FontSize = 18,
                };
                stackTitle.Children.Add(temp3);
                int i = 0;
                _employeeIds = new Dictionary<int, string>();
                // Each cache item pairs the attendance with a flag; the flag is read only in
                // BtnDelete_Click, where it chooses between closing and creating the attendance on
                // the server.
                var lstAttendance = AttendanceCache.Instance.Cache.Items;
                foreach (Tuple<IikoAttendance, bool> attendance in lstAttendance)
                {
                    string employeeId = attendance.Item1.EmployeeId;
                    // new Guid throws if EmployeeId is not a GUID; the catch below then ends the
                    // loop, so this row and all later rows are left out.
                    var employee = PluginContext.Operations.GetUserById(new Guid(employeeId));
                    _employeeIds.Add(i, employeeId);
                    TextBox textBoxName = new TextBox()
                    {
                        Text = employee.Name,
                        Background = Brushes.White,
                        Height = nHieght / 15,
                        Width = nWidth / 5,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        IsReadOnly = true,
                        FontSize = 18
                    };
                    stack.Children.Add(textBoxName);
                    stack.Width = nWidth / 1.67;
                    TextBox textBoxDate = new TextBox()
                    {
                        Text = attendance.Item1.DateFrom.ToString("G"),
                        Background = Brushes.White,
                        Height = nHieght / 15,
                        Width = nWidth / 5,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        IsReadOnly = true,
                        FontSize = 18
                    };
                    stack.Children.Add(textBoxDate);
                    Button btnDelete = new Button()
                    {
                        Content = "❌",
                        Background = Brushes.White,
                        Height = nHieght / 15,
                        Width = nWidth / 5,
                        Foreground = Brushes.Red,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        FontSize = 20,
                        TabIndex = i,
                    };
                    // i is incremented only after TabIndex is set, so each row's dictionary key
                    // and TabIndex match.
                    i++;
                    btnDelete.Click += BtnDelete_Click;
                    stack.Children.Add(btnDelete);
                }
            }
            catch(Exception ex)
            {
                 PluginContext.Log.Error($"{ex}");
            }

        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Marks one row's attendance as ended now. If the cached flag is true the edited
        /// attendance goes to CloseAttendance, otherwise to CreateAttendanceFinal. A true result
        /// removes the entry from AttendanceCache and turns the button into a green check. A false
        /// result changes nothing, so the row can be clicked again. The row stays on screen either
        /// way.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                string employeeId = _employeeIds[button.TabIndex];
                var user = PluginContext.Operations.GetUserById(new Guid(employeeId));
                IikoAttendance attendance = new IikoAttendance();
                // The entry is fetched again by user id at click time rather than reused from the
                // constructor, so the flag and attendance reflect the cache as it is now.
                AttendanceCache.Instance.Cache.TryGetById(user.Id, out var iikoAttendance);
                attendance = iikoAttendance.Item1;
                attendance.DateTo = DateTime.Now;
                PluginContext.Log.Info($"Trying to close attendance for emloyee with id {employeeId} and index on page {button.TabIndex}...");
                    if (iikoAttendance.Item2)
                    {
                        bool result = BiometricPlugin.IikoBiometricApiClient.CloseAttendance(attendance);
                        PluginContext.Log.Info($"Attendance was changed (closed: {result})");
                        if (result)
                        {
                            AttendanceCache.Instance.Cache.Delete(user.Id);
                            button.Content = "✔";
                            button.Foreground = Brushes.Green;
                        }
                    }
                    else
                    {
                        bool result = BiometricPlugin.IikoBiometricApiClient.CreateAttendanceFinal(attendance);
                        PluginContext.Log.Info($"Attendance was created (closed: {result})");
                        if (result)
                        {
                            AttendanceCache.Instance.Cache.Delete(user.Id);
                            button.Content = "✔";
                            button.Foreground = Brushes.Green;
                        }
                    }
            }
            catch(Exception ex)
            {
                // Exceptions here are logged at Info level and leave the button unchanged.
                PluginContext.Log.Info($"{ex}");
            }


        }
    }
}
