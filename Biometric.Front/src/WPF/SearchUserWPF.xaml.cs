/*
 * Lets the operator pick an employee by name from a grid of buttons and opens the User window for
 * that employee. The employee list is loaded once in the constructor. Each change of _input, from
 * typing or from the on-screen keyboard, reruns UpdateSearch, which removes the old buttons,
 * builds new ones for matching names and adds them to employerGrid. Selecting an employee hides
 * this window, dispatches the User dialog and shows this window modally again. Cancelling restarts
 * synchronization before closing.
 */
using Biometric.Front.BioWpf;
using Biometric.Front.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UiDispatcher = BeOpen.Front.UI.UiDispatcher;

namespace Biometric.Front.WPF
{
    public partial class SearchUserWPF : Window
    {
        private string _input = string.Empty;

        private IViewManager _vm;

        // Employees
        private List<IUser> _allUsers;

        /// <summary>
        /// Buttons currently placed in employerGrid; ClearEmployeebuttons relies on this list to
        /// know what to remove.
        /// </summary>
        private List<Button> _buttons;

        public SearchUserWPF(
            IViewManager vm
            )
        {
            try
            {
                _vm = vm;
                // Only users of type Employee whose Code is not an empty string are offered, and
                // the list is not reloaded while the window is open.
                _allUsers = PluginContext.Operations
                    .GetUsers()
                    .Where(u => u.Type == UserType.Employee && u.Code != string.Empty)
                    .ToList();
                _buttons = new List<Button>();

                InitializeComponent();
                EmployeeList.Text = Properties.Resources.TitleWpf;
                CancelButton.Content = Properties.Resources.Cancel;
                Search.FontSize = 24;

                Keyboard.Focus(Search);
                UpdateSearch();

                PluginContext.Log.Info($"[SearchUserWPF] Created with {_allUsers.Count} users");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[SearchUserWPF] Error: {ex}");
            }
        }

        private void UpdateSearch()
        {
            // Matching is a case-insensitive substring test on the name, so an empty _input keeps
            // every employee.
            var searchUser = new List<IUser>(_allUsers.Where(u => u.Name.ToLower().Contains(_input?.ToLower())));
            ClearEmployeebuttons();
            SelectUsersForDisplay(searchUser);
            ShowButtons(_buttons);
            PluginContext.Log.Info($"[SearchUserWPF:UpdateSearch] Show {searchUser.Count} users");
        }

        private void SelectUsersForDisplay(List<IUser> users)
        {
            int index = 0;
            int i = 0;
            // Three buttons per row, with rows = Count / 3 + 1: 7 users give 3 rows filled 3, 3,
            // 1, and 6 users also give 3 rows with the last one empty.
            for (int c = 0, d = users.Count / 3 + 1; c < d; c++)
            {
                RowDefinition row = new RowDefinition();
                row.Height = GridLength.Auto;
                employerGrid.RowDefinitions.Add(row);
            }
            foreach (var u in users)
            {
                // Every third button wraps to the next row, so user n lands at row n / 3, column n
                // % 3.
                if (i == 3)
                {
                    index++;
                    i = 0;
                }

                var btn = new Button();
                var temp = new TextBlock();
                temp.Text = u.Name;
                temp.TextWrapping = TextWrapping.Wrap;
                btn.Content = temp;
                btn.Style = FindResource("WhiteButtonStyle") as Style;
                // The user is kept in Tag so SelectEmployee_Click can read it back without another
                // lookup.
                btn.Tag = u;
                btn.Click += SelectEmployee_Click;
                btn.Height = 100;
                btn.Width = 300;

                Grid.SetRow(btn, index);
                Grid.SetColumn(btn, i);
                _buttons.Add(btn);
                i++;
            }
        }

        private void ClearEmployeebuttons()
        {
            foreach (Button btn in _buttons)
            {
                employerGrid.Children.Remove(btn);
                // Unhooking Click drops the discarded buttons' reference to this window.
                btn.Click -= SelectEmployee_Click;
            }

            _buttons = new List<Button>();
        }

        private void ShowButtons(List<Button> buttons)
        {
            foreach (var btn in buttons)
            {
                employerGrid.Children.Add(btn);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            PluginContext.Log.Info("[SearchUserWPF:Cancel_Click] Closing...");

            BiometricPlugin.SynchronizationService.StartSynchronization();
            Close();
        }

        private void TextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            var textbox = (TextBox)e.OriginalSource;
            // Collapses any selection to a caret at its end before the text is stored and the grid
            // rebuilt.
            textbox.Select(textbox.SelectionStart + textbox.SelectionLength, 0);
            _input = textbox.Text;
            UpdateSearch();
        }

        private void SelectEmployee_Click(object sender, RoutedEventArgs e)
        {
            var selectedUser = (IUser)((Button)sender).Tag;
            PluginContext.Log.Info($"[SearchUserWPF:SelectEmployee_Click] Employee {selectedUser.Name} selected");
            Hide();
            UiDispatcher.DispatcherCallback(() =>
            {
                var employeeInfo = new User(selectedUser);
                employeeInfo.ShowDialog();
            });
            // The search window is shown modally again after the User dialog is handed to the
            // dispatcher, and it keeps the current filter.
            this.ShowDialog();
        }

        private void OpenKeyboard_Click(object sender, RoutedEventArgs e)
        {
            PluginContext.Log.Info("[SearchUserWPF:OpenKeyboard_Click] Open keyboard...");

            // Make window not topmost, hide it, show keyboard, set input retreived keyboard into textbox, restore WPF
            this.Topmost = false;
            this.Hide();
            UpdateLayout();

            // The keyboard starts from the current Search text, and its result replaces both
            // _input and the box text.
            _input = _vm.ShowKeyboard(Properties.Resources.TitleWpf, Search.Text, true, int.MaxValue, false, false);
            Search.Text = _input;

            PluginContext.Log.Info($"[SearchUserWPF:OpenKeyboard_Click] Keyboard closed, input = {_input}");
            this.ShowDialog();
        }
    }
}
