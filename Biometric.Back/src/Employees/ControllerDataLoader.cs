/*
 * Pulls face records and employee card numbers from csmae1r terminals registered on the server,
 * and pushes the faces to the ACS. Controllers come from the API client and are limited to the
 * current org unit unless the company is a chain. Each controller's connection properties are read
 * from JSON to build a device client, which is pinged before use. Faces are looked up by the card
 * of each non-deleted employee, then posted in a background task under a shared static lock,
 * skipping owners that already have a face in the ACS. Card numbers are read page by page from
 * each online terminal and concatenated across controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Newtonsoft.Json;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Models;
using Biometric.External.FaceHelper;
using Resto.Common;
using UserInfoEmpl = Biometric.DeviceClient.Models.UserInfoEmpl;

namespace Biometric.Back.Employees
{
    /// <summary>
    /// Класс для работы с контроллером
    /// </summary>
    public class ControllerDataLoader
    {
        private BiometricApiClient _apiClient;
        private OrgUnit _orgUnit;
        /// <summary>
        /// Static, so sends from every instance and every controller run one at a time, and each
        /// send's UpdateAll happens only after the previous send has finished.
        /// </summary>
        private static readonly object _sendFacesLock = new object();

        public ControllerDataLoader(OrgUnit orgUnit)
        {
            // Server address, timeout and credentials are read from the settings singleton once,
            // here, and handed to the API client.
            _apiClient = new BiometricApiClient(Settings.SettingsLoader.Instance.ServerAddress, Settings.SettingsLoader.Instance.Timeout, Settings.SettingsLoader.Instance.Login, Settings.SettingsLoader.Instance.Pas);
            _orgUnit = orgUnit;
            NLogger.Log.Info("[ControllerDataLoader] Created");
        }

        /// <summary>
        /// Отправить лица csma-e1r с всех найденных контроллеров в асс
        /// </summary>
        public void SendFacesFromAllControllersToAcs(Action<Employee, bool> action)
        {
            try
            {
                // Only csmae1r controllers are handled; in a chain setup all of them are used,
                // otherwise only those whose OrgUnit matches this instance's org unit.
                var controllers = _apiClient.GetControllers().Where(c => c.ControllerModel == ControllerModelEnum.csmae1r);
                if(!CompanySetup.IsChain)
                {
                    controllers = controllers.Where(c => c.OrgUnit == _orgUnit.Id);
                }

                // Lazy query: it is evaluated again against EmployeeDataLoader each time a
                // controller's faces are loaded.
                var employees = EmployeeDataLoader.Instance.Employees.Where(e => !e.IsDeleted);

                foreach (var controller in controllers)
                {
                    // ConnectionProperties is turned into a string and parsed as JSON; it must
                    // carry Ip, WebPort, Login and Pass for the client below.
                    HikvisonControllerConnectionProperties connection = JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));

                    NLogger.Log.Info($"[ControllerDataLoader:SendFacesFromControllersToAcs] Trying to send faces to acs from controller {connection.Ip}:{connection.WebPort}");
                    var client = new Biometric.DeviceClient.Client(connection.Ip, connection.WebPort, connection.Login, connection.Pass);

                    // проверка, что контроллер доступен по сети
                    var online = client.PingScanner();
                    if (!online)
                    {
                        NLogger.Log.Error($"[ControllerDataLoader:SendFacesFromControllersToAcs] Controller {connection.Ip}:{connection.WebPort} skipped because it is offline!");
                        continue;
                    }

                    // подгружаем лица с контроллера
                    var facesFromController = GetFacesFromController(client, employees);
                    // A controller with no matched faces starts no background send.
                    if (facesFromController.Count() == 0)
                    {
                        NLogger.Log.Warn($"[ControllerDataLoader:SendFacesFromControllersToAcs] There are no loaded faces from controller {connection.Ip}:{connection.WebPort}!");
                        continue;
                    }

                    // отправляем лица в асс
                    Task.Run(() => { lock (_sendFacesLock) SendFacesListToAcs(action, facesFromController, controller.ControllerId); });
                }
            }
            catch (Exception e)
            {
                NLogger.Log.Error($"[ControllerDataLoader:SendFacesFromControllersToAcs] Error {e}");
            }
        }

        /// <summary>
        /// Runs under _sendFacesLock. Posts each face whose owner has no non-deleted face in the
        /// ACS, then reports that owner to the callback with true.
        /// </summary>
        private void SendFacesListToAcs(Action<Employee, bool> action, IEnumerable<FaceModel> faces, Guid controllerId)
        {
            // исключаем лица, которые уже есть в асс
            EmployeeDataLoader.Instance.UpdateAll();
            // acsFaces is lazy, so the Any below filters the refreshed Faces list again for every
            // face.
            var acsFaces = EmployeeDataLoader.Instance.Faces.Where(f => !f.IsDeleted);

            foreach (var face in faces)
            {
                // Example: if the ACS holds a live face for employee A, A's face from this
                // controller is skipped and the callback is not called for A.
                if (acsFaces.Any(ffa => ffa.Owner == face.Owner)) continue;

                try
                {
                    // отправляем лицо в асс
                    var result = _apiClient.TryPostFace(face, controllerId);
                    // A false result is logged and the face is skipped, so the callback is called
                    // only after a successful post.
                    if (!result)
                    {
                        NLogger.Log.Error($"[HikvisionController:SendFacesFromControllerToAcs] Face of employee with Id {face.Owner} was not sent to acs!");
                        continue;
                    }

                    // FirstOrDefault gives null when the owner is not in the employee list, so the
                    // callback may receive null.
                    action(EmployeeDataLoader.Instance.Employees.FirstOrDefault(e => e.Id == face.Owner), true);
                    NLogger.Log.Info($"[HikvisionController:SendFacesFromControllerToAcs] Face of employee with Id {face.Owner} was successfully sent to acs!");
                }
                catch (System.Net.WebException we)
                {
                    // Only WebException is caught per face, so the remaining faces are still tried
                    // after a network error; any other exception ends the task.
                    NLogger.Log.Error($"[HikvisionController:SendFacesFromControllerToAcs] Error on sending face to acs: {we}");
                }
            }
        }

        /// <summary>
        /// Загрузить лица с контроллера
        /// </summary>
        private IEnumerable<FaceModel> GetFacesFromController(Client client, IEnumerable<Employee> employees)
        {
            // Gets one entry per employee that has a matching face; an employee without a card or
            // without a match adds nothing.
            var faces = new List<FaceModel>();

            // ищем лица на контроллере по карте с помощью FDSearch
            // небольшой буст, т.к. всех людей, введенных с карты, должно было залить и лицо (в админке)
            foreach (var employee in employees)
            {
                // A face is held under its employee's card, so an employee without one has none there.
                if (string.IsNullOrEmpty(employee.Card)) continue;

                // Asks the terminal's face library for records whose FPID equals the card number,
                // taking the first page of up to 30.
                var img = new Img
                {
                    SearchResultPosition = 0,
                    MaxResults = 30,
                    FaceLibType = "blackFD",
                    FDID = "1",
                    FPID = employee.Card
                };

                var response = client.GetImg(img);
                // A null response or a missing or empty match list means the terminal holds no face for this card;
                // the employee is skipped.
                if (response == null || response.MatchList == null || !response.MatchList.Any()) continue;

                NLogger.Log.Info("[ControllerDataLoader:GetFacesFromController] Found image for employee with card " + employee.Card);
                // Only the first match is used: its image is downloaded from FaceURL, and its
                // ModelData becomes the face template.
                var imgResponse = client.DownloadImg(response.MatchList[0].FaceURL);

                // The downloaded image is passed through HelperScaner.EncryptString with the
                // employee's card as the second argument, and the result is stored as FaceImg.
                var face = HelperScaner.EncryptString(imgResponse, employee.Card);
                var faceModel = new FaceModel
                {
                    Face = response.MatchList[0].ModelData,
                    Owner = employee.Id,
                    FaceImg = face
                };

                faces.Add(faceModel);
            }

            NLogger.Log.Info($"[ControllerDataLoader:GetFacesFromController] Total collected faces from controller: {faces.Count()}");
            return faces;
        }

        /// <summary>
        /// Получить список карт сотрудников с привязанных к группе контроллеров
        /// </summary>
        public IEnumerable<string> GetEmployeesFromControllers()
        {
            // Uses the same controller selection as SendFacesFromAllControllersToAcs; the ping is
            // done per controller in GetEmployeeCardsFromController.
            var controllers = _apiClient.GetControllers().Where(c => c.ControllerModel == ControllerModelEnum.csmae1r);
            if (CompanySetup.IsChain == false)
            {
                controllers = controllers.Where(c => c.OrgUnit == _orgUnit.Id);
            }

            IEnumerable<string> cardNumbers = new List<string>();
            foreach (var controller in controllers)
            {
                HikvisonControllerConnectionProperties connection = JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));
                var numbersFromController = GetEmployeeCardsFromController(connection);
                // Concat keeps duplicates, so a card stored on two controllers appears twice; an
                // offline controller adds an empty sequence.
                cardNumbers = cardNumbers.Concat(numbersFromController);
            }

            return cardNumbers;
        }

        /// <summary>
        /// Pages through the terminal's user list and returns every EmployeeNo; an offline
        /// terminal, or a missing first response, gives an empty result.
        /// </summary>
        private IEnumerable<string> GetEmployeeCardsFromController(HikvisonControllerConnectionProperties connection)
        {
            var client = new Client(connection.Ip, connection.WebPort, connection.Login, connection.Pass);

            // проверка, что контроллер доступен по сети
            var online = client.PingScanner();
            if (!online)
            {
                NLogger.Log.Error($"[ControllerDataLoader:GetEmployeeCardsFromController] Controller {connection.Ip}:{connection.WebPort} is offline!");
                return Enumerable.Empty<string>();
            }

            online = client.ConnectDevice();
            const int maxResults = 30;
            // position is the offset of the next page; it advances by the count the terminal
            // reports returning, not by maxResults.
            var position = 0;
            var totalMatches = 0;
            IEnumerable<string> cardNumbers = new List<string>();

            // Repeats until the collected count reaches TotalMatches. Example: TotalMatches 75
            // with pages of 30, 30 and 15 moves position to 30, 60 and 75, and stops after the
            // third request.
            do
            {
                // Each page request gets a fresh SearchID.
                var req = new SearchEmp
                {
                    UserInfoSearchCond = new UserInfoSearchCond
                    {
                        SearchID = Guid.NewGuid().ToString(),
                        MaxResults = maxResults,
                        SearchResultPosition = position,
                    }
                };

                var response = client.SearchEmployee(req);
                // A null response, search block or user list stops paging and keeps the cards
                // already collected.
                if (!(response != null && response.UserInfoSearch != null) 
                    || response.UserInfoSearch.UserInfo == null)
                {
                    break;
                }

                position += response.UserInfoSearch.NumOfMatches;
                totalMatches = response.UserInfoSearch.TotalMatches;
                var numbers = response.UserInfoSearch.UserInfo.Select(r => r.EmployeeNo);
                NLogger.Log.Info($"[ControllerDataLoader:GetEmployeesFromController] Collected cards from controller: {numbers.Count()}, searchPosition: {position}, totalMatches: {totalMatches}");

                // cardNumbers is a growing Concat chain, so each Count() in the loop condition and
                // the logs walks through every page collected so far.
                cardNumbers = cardNumbers.Concat(numbers);
            }
            while (cardNumbers.Count() < totalMatches);

            NLogger.Log.Info($"[ControllerDataLoader:GetEmployeesFromController] Total collected cards from controller: {cardNumbers.Count()}");
            return cardNumbers;
        }

    }
}
