/*
 * Shows one front user's biometric data and lets that user's fingerprints be enrolled or removed
 * on the biometric server. The constructor makes sure the user has a card, fills the labels,
 * builds the API client from SettingsLoader settings and calls UpdateEmployeeData.
 * UpdateEmployeeData finds the server employee whose ExtId equals the user Id, caches that
 * employee's non-deleted fingerprints and shows the No and Yes controls only when some exist.
 * Adding fingers hides this window, opens the enrollment dialog with the cached list, then
 * refreshes and reopens it modally. Deleting removes each active fingerprint, then the employee
 * unless active faces remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BeOpen.Common.Cache;
using Biometric.Front.BioWpf;
using Biometric.Front.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Settings;
using Biometric.Front.Properties;
using BeOpen.Front.UI;

namespace Biometric.Front.BioWpf
{
    /// <summary>
    /// Логика взаимодействия для User.xaml
    /// </summary>

    public partial class User : Window
    {
        /// <summary>
        /// The user the window was opened for; it is replaced in the constructor when a card has to
        /// be generated.
        /// </summary>
        IUser _userIiko; //выбранный юзер из айки
        /// <summary>
        /// Static, so it is shared by all instances, and each constructor call replaces it with a
        /// client built from the current settings.
        /// </summary>
        private static BiometricApiClient _apiClient;
        /// <summary>
        /// Assigned only when the employee is found on the server; otherwise it keeps its previous
        /// value, which is null before the first match.
        /// </summary>
        IEnumerable<FingerprintModel> _fingerprints; //найденные отпечатки пальцев
        public User(IUser user)
        {
            InitializeComponent();

            //после InitializeComponent
            Topmost = true;
            _userIiko = user;
            if (string.IsNullOrEmpty(_userIiko.Card)) //у пользователя нет карты - генерим и записываем ее в базу
            {
                var res = BiometricPlugin.IikoBiometricApiClient.NewCard(_userIiko.Id.ToString()); //генерим карту
                // Blocks for three seconds before re-reading the user list; the lookup by Id
                // replaces _userIiko, so the Name and Card shown below come from the reloaded
                // user.
                Thread.Sleep(3000);
                _userIiko = PluginContext.Operations.GetUsers().FirstOrDefault(u => u.Id == _userIiko.Id);
            }
            EmployeeName.Content = _userIiko.Name;
            FingersText.Content = Properties.Resources.FingersText;
            CardText.Content = Properties.Resources.CardText;
            DeleteText.Content = Properties.Resources.DeleteText;
            CardNumder.Content = _userIiko.Card;
            btnCancel.Content = Properties.Resources.Cancel;
            No.Visibility = Visibility.Collapsed; //прячем Нет
            Yes.Visibility = Visibility.Collapsed; //прячем Да
            var serverAddress = new Uri(SettingsLoader.Instance.Settings.ServerAddress);
            // The client has to exist before UpdateEmployeeData runs, because both of its server
            // requests go through it.
            _apiClient = new BiometricApiClient(serverAddress, SettingsLoader.Instance.Settings.Timeout, SettingsLoader.Instance.Settings.Login, SettingsLoader.Instance.Settings.Pas);
            UpdateEmployeeData();
           
        }
        private void UpdateEmployeeData()
        {
            var employees = _apiClient.GetEmployee(false);
            // If several employees share the same ExtId, the first one returned is used.
            var foundEmployee = employees.FirstOrDefault(e => e.ExtId == _userIiko.Id);//ищем юзера с нашим ИД
            if (foundEmployee == null) //если юзера нет на биометрии
            {
                No.Visibility = Visibility.Collapsed; //прячем Нет
                Yes.Visibility = Visibility.Collapsed; //прячем Да
            }
            else
            { //найден юзер
                // This list excludes fingerprints marked deleted and is what the enrollment
                // dialog receives.
                _fingerprints = _apiClient.GetFingerprint(false).Where(f => !f.IsDeleted && f.Owner == foundEmployee.Id);
                // Count() enumerates the filter, so a server list whose entries are all deleted or
                // all owned by others is treated like having no fingerprints.
                if (_fingerprints == null || _fingerprints.Count() == 0) //отпечатков нет
                {
                    No.Visibility = Visibility.Collapsed; //прячем Нет
                    Yes.Visibility = Visibility.Collapsed; //прячем Да
                }
                //если отпечатки есть делаем видимым
                else
                {
                    No.Visibility = Visibility.Visible; //делаем видимым Нет
                    Yes.Visibility = Visibility.Visible; //делаем видимым Да
                    // Blocks the UI thread for 200 ms, then forces a layout pass so the newly
                    // visible buttons are measured and arranged.
                    Thread.Sleep(200);
                    this.UpdateLayout();
                }

            }
        }
        //кнопка Назад
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();//закрываем окно юзера
        }
        //добавляем отпечатки пальцев
        private void AddFingers_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden rather than closed, so it can be shown again with the same user
            // and client.
            Hide();
            UiDispatcher.DispatcherCallback(() =>
                {
                    var bioC = new BioControlWpf(_userIiko, _fingerprints);
                    bioC.ShowDialog();
                }
            );
            // Re-reads fingerprints so the buttons reflect the enrollment, then shows this window
            // again as a modal dialog.
            UpdateEmployeeData();
            ShowDialog();
        }
        //Удаляем даные о пальцах из биометрии
        private void ClickOnDeleteFingerprintsButton(object sender, RoutedEventArgs e)
        {
            var employees = _apiClient.GetEmployee(false);
            var foundEmployee = employees.FirstOrDefault(emp => emp.ExtId == _userIiko.Id);
            // Nothing is deleted when the user has no matching employee; the case is only logged.
            if (foundEmployee == null)
            {
                PluginContext.Log.Error($"[User:ClickOnDeleteFingerprintsButton] Employee {_userIiko.Name} with card {_userIiko.Card} not found on biometric server!");
                return;
            }
            var userFingers = _apiClient.GetFingerprint(false).Where(f => !f.IsDeleted && f.Owner == foundEmployee.Id);
            if (userFingers == null)
            {
                PluginContext.Log.Error($"[User:ClickOnDeleteFingerprintsButton] Fingerprint of employee {_userIiko.Name} with card {_userIiko.Card} not found on biometric server!");
                return;
            }
            // Each deletion is attempted on its own, and a failure is logged without stopping the
            // loop.
            foreach (FingerprintModel x in userFingers)
            {
                var res = _apiClient.TryDeleteFingerprint(x.Id); //пытаемся удалить отпечаток с биометрии
                if (!res)
                {
                    PluginContext.Log.Error($"[User:ClickOnDeleteFingerprintsButton] Fingerprint of employee {_userIiko.Name} with card {_userIiko.Card} was not deleted from biometric server!");
                }
                else
                    PluginContext.Log.Info($"[User:ClickOnDeleteFingerprintsButton] Fingerprint of employee {_userIiko.Name} with card {_userIiko.Card} was deleted from biometric server!");
            }
            UpdateEmployeeData(); //обновляем данные пользователя
            // Faces are filtered by owner only, and the deleted flag is checked in the Count
            // below; for example, two faces both marked deleted give a count of 0, so the employee
            // is deleted.
            var userFaces = _apiClient.GetFace(null, false).Where(f=>f.Owner==foundEmployee.Id);
            if (userFaces != null && userFaces.Count(f=>!f.IsDeleted)!=0)
            {
                PluginContext.Log.Info($"[User:ClickOnDeleteFingerprintsButton] Employee {_userIiko.Name} with card {_userIiko.Card} was not deleted from biometric server becouse he has faces!");
            }
            else
            {
                var res = _apiClient.TryDeleteEmployee(foundEmployee.Id);
                if (!res)
                {
                    PluginContext.Log.Error($"[User:ClickOnDeleteFingerprintsButton] Employee {_userIiko.Name} with card {_userIiko.Card} was not deleted from biometric server!");
                }
                else
                    PluginContext.Log.Info($"[User:ClickOnDeleteFingerprintsButton] Employee {_userIiko.Name} with card {_userIiko.Card} was deleted from biometric server!");
            }
        }
    }
}
