/*
 * Keeps a face-recognition access device and the plugin's cached employee and face data in step,
 * in both directions. TrySynchronize connects to the device through a Client built from the JSON
 * connection settings. It reads the list of cards the device holds once and passes that snapshot
 * to each later step, so removals and pushes made during the run are not reflected in it. Deleted
 * employees and faces are removed from the device before live ones are pushed, and only then are
 * cards and faces found only on the device posted to the biometric server through
 * BiometricApiClient. Face images are kept encrypted in the cache with the owner's card as key,
 * and the device indexes both users and faces by that card.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Models;
using Biometric.DeviceClient.Models.CardInfo;
using Biometric.External.FaceHelper;
using Biometric.Front.Cache;
using Biometric.Front.Properties;
using Biometric.Front.Settings;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions.Deprecated;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace Biometric.Front.Controllers
{
    public class HikvisionController : BaseController
    {
        /// <summary>
        /// Each step calls GetEmployees and GetFaces itself rather than sharing one result. Its
        /// Cache is also handed to the listener.
        /// </summary>
        private readonly DataCacheProvider _cacheProvider;

        /// <summary>
        /// Device address, web port, login and password, parsed once from the controller record.
        /// TrySynchronize builds its Client from them, and they also appear in log messages.
        /// </summary>
        private readonly HikvisonControllerConnectionProperties _controllerSettings;

        /// <summary>
        /// The record passed in at construction. GetController returns it, and its ControllerId
        /// tags faces posted to the biometric server.
        /// </summary>
        private readonly Controller _controller;

        public HikvisionController(Controller controller, DataCacheProvider cacheProvider)
        {
            _cacheProvider = cacheProvider;

            _controller = controller;

            // Settings are deserialized before the listener is created because the listener
            // receives them. Connection properties that are not valid JSON make JsonConvert throw,
            // so construction fails.
            _controllerSettings = 
                JsonConvert.
                    DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));

            Listener = new HikvisionControllerListener(this, _controllerSettings, _cacheProvider.Cache);

            PluginContext.Log.Info("[HikvisionController] Created");
        }

        public override Controller GetController()
        {
            return _controller;
        }

        public override void TrySynchronize()
        {
            PluginContext.Log.Info($"[HikvisionController:TrySynchronize] Controller: {_controllerSettings.Ip}:{_controllerSettings.WebPort}, login: {_controllerSettings.Login}");

            var client = new Client(_controllerSettings.Ip, _controllerSettings.WebPort, _controllerSettings.Login, _controllerSettings.Pass);

            // A false result stops synchronization with an exception before any device data is
            // read.
            var connection = client.ConnectDevice();

            if (connection == false)
            {
                throw new Exception($"[HikvisionController:TrySynchronize] Failed to synchronize controller {_controllerSettings.Ip}! Controller is offline!");
            }

            // The card snapshot is taken outside the try, so a WebException while paging through
            // users propagates without the listener being reconnected.
            var cardsOnController = GetEmployeesFromController(client);

            try
            {
                client.SyncTime();

                // The time control button and the check-in and check-out labels are configured
                // only when the FaceScannerTimeControl setting is on.
                if (Properties.Settings.Default.FaceScannerTimeControl)
                {
                    client.SetTimeControllButtonSetting();
                    SetCheckInConfig(client);
                }

                // Removals use the snapshot to target cards the device holds, and pushes use it to
                // skip cards already there. The face pull at the end queries the device again, so
                // it also sees faces uploaded in this run; those whose owner and template match a
                // live cached face are filtered out there.
                RemoveDeletedEmployeesFromController(client, cardsOnController);

                RemoveDeletedFacesFromController(client);

                PushEmployeesFromAcsToController(client, cardsOnController);

                PushFacesFromAcsToController(client);
                
                SendEmployeeFromControllerToAcs(cardsOnController);

                SendFacesFromControllerToAcs(client, cardsOnController);
            }
            catch (WebException e)
            {
                PluginContext.Log.Info($"[HikvisionController:TrySynchronize] Error: {e}");
                
                Listener.Reconnect();
                
                throw;
            }
            
            // Normal completion also reconnects the listener.
            Listener.Reconnect();

            PluginContext.Log.Info("[HikvisionController:TrySynchronize] Hikvision synchronization complete!");
        }

        /// <summary>
        /// Sends two attendance-status settings, checkIn and checkOut, each enabled and labelled
        /// from the resources. The two calls are independent and their results are only logged, so
        /// a failed first call does not stop the second.
        /// </summary>
        private void SetCheckInConfig(Client client)
        {
            var request =
                new SetAttendanceStatus
                {
                    Attendance = new AttendanceLabel
                    {
                        Enable = true,
                        AttendanceStatus = "checkIn",
                        Label = Resources.AttendanceOpenWithScanner
                    }
                };

            var setCheck = client.SetCheckInConfiguration(request);
            
            PluginContext.Log.Info($"[HikvisionController:SetCheckInConfig] Set checkIn operation status: {setCheck}, body {JsonConvert.SerializeObject(request)}");
            
            request = new SetAttendanceStatus
            {
                Attendance = new AttendanceLabel
                {
                    Enable = true,
                    AttendanceStatus = "checkOut",
                    Label = Resources.CloseBtnTitle
                }
            };

            setCheck = client.SetCheckInConfiguration(request);

            PluginContext.Log.Info($"[HikvisionController:SetCheckInConfig] Set checkOut operation status: {setCheck}, body {JsonConvert.SerializeObject(request)}");
        }

        /// <summary>
        /// Creates a device user and a card for each live cached employee whose card is not already
        /// in the snapshot. The display name comes from the front user with the same card. When the
        /// snapshot is empty no filtering is done and every live employee is attempted.
        /// </summary>
        private void PushEmployeesFromAcsToController(Client client, IEnumerable<string> cardsOnController)
        {
            var employees = _cacheProvider.GetEmployees().Where(e => !e.IsDeleted);

            var users = PluginContext.Operations.GetUsers();

            PluginContext.Log.Info($"[HikvisionController:PushEmployeesFromAcsToController] Employees count is {employees.Count()}!");

            if (cardsOnController != null && cardsOnController.Count() > 0) employees = employees.Where(e => !cardsOnController.Any(c => c == e.Card));

            if (employees == null || employees.Count() == 0)
            {
                PluginContext.Log.Info($"[HikvisionController:PushEmployeesFromAcsToController] Not found any employee to send to controller!");
                return;
            }

            var successfullyCounter = 0;

            foreach (var employee in employees)
            {
                // Employees with no matching front user, or whose roles cannot be read, are logged
                // and skipped without being counted.
                var user = users.FirstOrDefault(x => x.Card == employee.Card);

                if (user == null)
                {
                    PluginContext.Log.Warn($"[HikvisionController:PushEmployeesFromAcsToController] Employee with card {employee.Card} from org with id {employee.Org} not found on iikoFront!");
                    continue;
                }

                var roles = user.GetUserRoles();

                if (roles == null)
                {
                    PluginContext.Log.Warn($"[HikvisionController:PushEmployeesFromAcsToController] Failed to get roles for employee with card {employee.Card} from org with id {employee.Org} !");
                    continue;
                }

                // Holding a role named "ACS" sets LocalUIRight on the device user; any other set
                // of roles leaves it false.
                var isAdmin = roles.Any(r => r.Name == "ACS");

                // The card value doubles as the device EmployeeNo, which is how the other steps
                // find users and faces on the device. Validity starts at the local time of the
                // request and ends at the fixed end time in the code, both formatted without a
                // zone and marked local.
                var employeeRequest = new EmployeeJson
                {
                    UserInfo = new UserInfo
                    {
                        EmployeeNo = employee.Card,
                        Name = user.Name,
                        UserType = "normal",
                        Gender = "unknown",
                        LocalUIRight = isAdmin,
                        MaxOpenDoorTime = 0,
                        Valid = new Valid { Enable = true, BeginTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), EndTime = new DateTime(2037, 12, 31, 23, 59, 59).ToString("yyyy-MM-ddTHH:mm:ss"), TimeType = "local" },
                        DoorRight = "1",
                        RightPlan = new RightPlan[] { new RightPlan { DoorNo = 1, PlanTemplateNo = "1" } },
                        UserVerifyMode = ""
                    }
                };

                var postEmployee = client.PostEmployee(employeeRequest);

                if (postEmployee != System.Net.HttpStatusCode.OK)
                {
                    PluginContext.Log.Error($"[HikvisionController:PushEmployeesFromAcsToController] Failed post employee with card {employee.Card} from org with id {employee.Org} to controller {_controllerSettings.Ip}! Error code: {postEmployee}");
                    continue;
                }

                PluginContext.Log.Info($"[HikvisionController:PushEmployeesFromAcsToController] Employee with card {employee.Card} from org with id {employee.Org} was successfully sent to controller {_controllerSettings.Ip}");

                // The card record links CardNo to the same EmployeeNo and is sent only after the
                // user post returned OK.
                var postCard = new PostCard
                {
                    CardInfo = new CardInfo
                    {
                        CardNo = employee.Card,
                        EmployeeNo = employee.Card,
                        CardType = "normalCard"
                    }
                };

                var postCardResult = client.SendEmployeeCard(postCard);

                if (postCardResult == false)
                {
                    PluginContext.Log.Error($"[HikvisionController:PushEmployeesFromAcsToController] Failed send employee card {employee.Card} to controller! Error code: {postEmployee}");
                    continue;
                }

                // The counter rises only when both the user and the card were accepted.
                successfullyCounter++;
            }

            PluginContext.Log.Info($"[HikvisionController:PushEmployeesFromAcsToController] {successfullyCounter} employees successfully sent to controller {_controllerSettings.Ip}");
        }

        /// <summary>
        /// Uploads each live cached face whose owner is a live cached employee, but only if the
        /// device's face library has no entry under that employee's card.
        /// </summary>
        private void PushFacesFromAcsToController(Client client)
        {
            var faces = _cacheProvider.GetFaces().Where(f => !f.IsDeleted);

            var employees = _cacheProvider.GetEmployees().Where(e => !e.IsDeleted);

            var successfullyCounter = 0;

            foreach (var face in faces)
            {
                var employee = employees.FirstOrDefault(e => e.Id == face.Owner);

                if (employee == null) continue;

                var imgRequest = new Img
                {
                    SearchResultPosition = 0,
                    MaxResults = 1500,
                    FaceLibType = "blackFD",
                    FDID = "1",
                    FPID = employee.Card
                };

                var imgResult = client.GetImg(imgRequest);

                // A non-null MatchList means the device already holds a face for this card, so the
                // upload is skipped and faces already present are not resent on later runs.
                if (imgResult.MatchList != null) continue;

                try
                {
                    // Cached images are stored encrypted with the card as key and are decrypted
                    // only here, just before upload. A WebException from decrypting or sending is
                    // caught, so one failed face does not stop the loop; the lookup above the try
                    // is outside this handler.
                    var img = HelperScaner.DecryptString(face.FaceImg, employee.Card);

                    var putFace = new PutFace
                    {
                        FaceLibType = "blackFD",
                        FDID = "1",
                        FPID = employee.Card
                    };

                    var payload = JsonConvert.SerializeObject(putFace);

                    var result = client.SendEmployeeFace(img, payload);

                    PluginContext.Log.Info($"[HikvisionController:PushFacesFromAcsToController] Face of employee with card {employee.Card} from org with id {employee.Org} was successfully sent to controller {_controllerSettings.Ip}");
                    
                    successfullyCounter++;
                }
                catch (WebException we)
                {
                    PluginContext.Log.Info($"[HikvisionController:PushFacesFromAcsToController] Failed to sent face of empoloyee with card: {employee.Card} from org with id {employee.Org}. Error: {we}");

                    var res = we.Response == null ? null : new System.IO.StreamReader(we.Response.GetResponseStream()).ReadToEnd();
                }
            }

            PluginContext.Log.Info($"[HikvisionController:PushFacesFromAcsToController] {successfullyCounter} faces successfully sent to controller {_controllerSettings.Ip}");
        }

        /// <summary>
        /// Sends one batch request deleting cached employees marked deleted, by card. With a
        /// non-empty snapshot, a deleted employee stays in the batch only if its card is on the
        /// device and no live employee holds the same card. For example, if card 1001 belongs to
        /// both a deleted and a live employee, it is left on the device. With an empty snapshot
        /// that filter is skipped and every deleted employee is sent.
        /// </summary>
        private void RemoveDeletedEmployeesFromController(Client client, IEnumerable<string> cardsOnController)
        {
            var employees =_cacheProvider.GetEmployees().Where(e => !e.IsDeleted);

            var deletedEmployees = _cacheProvider.GetEmployees().Where(e => e.IsDeleted);

            if (cardsOnController != null && cardsOnController.Count() > 0) deletedEmployees = deletedEmployees.Where(e => !employees.Any(emp => emp.Card == e.Card) && cardsOnController.Any(c => c == e.Card));

            if (deletedEmployees == null || deletedEmployees.Count() == 0)
            {
                PluginContext.Log.Info($"[HikvisionController:RemoveDeletedEmployeesFromController] Controller {_controllerSettings.Ip} doesn`t have any employees to delete!");
                return;
            }

            var requestEmployees = deletedEmployees.Select(e => new EmployeeNoList { EmployeeNo = e.Card }).ToArray();

            var requestDelete = new DeleteEmp { UserInfoDelCond = new UserInfoDelCond { EmployeeNoList = requestEmployees } };

            // The result of the delete call is not inspected; the log line reports the request
            // count either way.
            client.DeleteEmployee(requestDelete);
            
            PluginContext.Log.Info($"[HikvisionController:RemoveDeletedEmployeesFromController] The request to remove {deletedEmployees.Count()} deleted employees from controller {_controllerSettings.Ip} was successfully executed ");
        }

        /// <summary>
        /// Removes from the device faces that the cache marks deleted. Device faces are read for
        /// every cached employee, deleted ones included, so a deleted employee's face can still be
        /// matched. Each employee with a card costs one search request, plus one image download
        /// when a face is found.
        /// </summary>
        private void RemoveDeletedFacesFromController(Client client)
        {
            var employees = _cacheProvider.GetEmployees();

            if (employees == null || employees.Count() == 0)
            {
                PluginContext.Log.Info($"[HikvisionController:RemoveDeletedFacesFromController] Controller {_controllerSettings.Ip} doesn`t have any employees to delete!");
                return;
            }

            var facesFromController = GetFacesFromController(client, employees);

            // A cached face qualifies only when it is marked deleted and a device face has the
            // same owner and the same template data. A deleted template that the device has since
            // replaced with a different one does not match and is not sent.
            var deletedFaces = _cacheProvider.GetFaces().Where(f => f.IsDeleted && facesFromController.Any(ffc => ffc.Owner == f.Owner && ffc.Face == f.Face));

            if (deletedFaces == null || deletedFaces.Count() == 0)
            {
                PluginContext.Log.Info($"[HikvisionController:RemoveDeletedFacesFromController] Controller {_controllerSettings.Ip} doesn`t have any faces to delete!");
                return;
            }

            // The device deletes faces by card, so each face's owner Id is mapped back to that
            // employee's card.
            var request = new DelFaceRecord
            {
                FPID = deletedFaces.Select(f => new FaceToDelete
                {
                    Value = employees.FirstOrDefault(e => e.Id == f.Owner).Card
                }).ToList()
            };

            try
            {
                client.DeleteFace(request);
            }
            catch (WebException we)
            {
                PluginContext.Log.Error($"[HikvisionController:RemoveDeletedFacesFromController] Error: {we}");
                return;
            }

            PluginContext.Log.Info($"[HikvisionController:RemoveDeletedFacesFromController] The request to remove {deletedFaces.Count()} deleted faces from controller {_controllerSettings.Ip} was successfully executed");
        }

        /// <summary>
        /// Registers on the biometric server each snapshot card that no cached employee, live or
        /// deleted, holds, provided a front user with that card exists. Server address, timeout and
        /// credentials come from the plugin settings.
        /// </summary>
        private void SendEmployeeFromControllerToAcs(IEnumerable<string> cardsOnController)
        {
            var employees = _cacheProvider.GetEmployees();

            var users = PluginContext.Operations.GetUsers();

            var biometricApiClient =
                new BiometricApiClient(new Uri(SettingsLoader.Instance.Settings.ServerAddress),
                    SettingsLoader.Instance.Settings.Timeout,
                    SettingsLoader.Instance.Settings.Login,
                    SettingsLoader.Instance.Settings.Pas);

            // The organization used is the one whose ExtId equals the configured GuidOrg. A
            // missing organization, unit list or zone list throws a plain Exception, which
            // TrySynchronize does not catch.
            var org = biometricApiClient.GetOrganization().FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.Settings.GuidOrg);

            var orgUnits = biometricApiClient.GetOrgUnit();

            var zones = biometricApiClient.GetZone();

            if (org == null || orgUnits == null || zones == null) throw new Exception("Failed to get organization or orgUnits or zones from biometric server!");

            var successfullyCounter = 0;

            foreach (var card in cardsOnController)
            {
                if (employees.Any(e => e.Card == card)) continue;

                var user = users.FirstOrDefault(u => u.Card == card);

                if (user == null) continue;

                // A new employee takes the front user's Id as ExtId and the host restaurant's
                // department as default unit. Every unit and zone the server returned becomes
                // allowed.
                var employee = new Employee
                {
                    Card = card,
                    ExtId = user.Id,
                    DefaultUnitId = PluginContext.Operations.GetHostRestaurant().DepartmentId,
                    IsDeleted = false,
                    Org = org.Id,
                    AllowedUnits = orgUnits.Select(u => u.Id).ToList(),
                    AllowedZones = zones.Select(u => u.Id).ToList()
                };

                // A false result is logged and the loop moves on to the next card.
                var postEmpl = biometricApiClient.TryPostEmployee(employee);

                if (postEmpl == false)
                {
                    PluginContext.Log.Error($"[HikvisionController:SendEmployeeFromControllerToAcs] Failed to sent employee with card {employee.Card} from controller to acs! employee = {JsonConvert.SerializeObject(employee)}");
                    continue;
                }

                PluginContext.Log.Info($"[HikvisionController:SendEmployeeFromControllerToAcs] Employee with card {employee.Card} was sent from controller to acs");

                successfullyCounter++;
            }

            PluginContext.Log.Info($"[HikvisionController:SendEmployeeFromControllerToAcs] {successfullyCounter} employees was successfully sent from controller to acs");
        }

        /// <summary>
        /// Posts to the biometric server the faces read from the device that the cache does not
        /// already hold as live faces with the same owner and template.
        /// </summary>
        private void SendFacesFromControllerToAcs(Client client, IEnumerable<string> cardsOnController)
        {
            var employees = _cacheProvider.GetEmployees().Where(e => !e.IsDeleted);

            if (employees == null || employees.Count() == 0)
            {
                PluginContext.Log.Info($"[HikvisionController:SendFacesFromControllerToAcs] Controller {_controllerSettings.Ip} doesn`t have any employees from acs to sync faces from controller to acs!");
                return;
            }

            // With a non-empty snapshot, only employees whose card is on the device are queried,
            // saving one device request for each card that is not there.
            if (cardsOnController != null && cardsOnController.Count() > 0) employees = employees.Where(e => cardsOnController.Any(c => c == e.Card));

            var faces = _cacheProvider.GetFaces();

            // GetFacesFromController runs once, when this line executes. The Where over its list
            // is deferred and is evaluated again by Count and by the loop, each time against the
            // cache faces read above.
            var facesFromController =
                GetFacesFromController(client, employees).Where(foc => !faces.Any(f => f.Owner == foc.Owner && foc.Face == f.Face && !f.IsDeleted));

            var biometricApiClient =
                new BiometricApiClient(new Uri(SettingsLoader.Instance.Settings.ServerAddress),
                    SettingsLoader.Instance.Settings.Timeout,
                    SettingsLoader.Instance.Settings.Login,
                    SettingsLoader.Instance.Settings.Pas);

            if (facesFromController == null || facesFromController.Count() == 0)
            {
                PluginContext.Log.Info($"[HikvisionController:SendFacesFromControllerToAcs] Controller {_controllerSettings.Ip} doesn`t have any faces to send to acs!");
                return;
            }

            var successfullyCounter = 0;

            foreach (var face in facesFromController)
            {
                try
                {
                    // Each face is tagged with this controller's ControllerId. A false result or a
                    // WebException skips only that face.
                    var post = biometricApiClient.TryPostFace(face, _controller.ControllerId);

                    if (post == false)
                    {
                        PluginContext.Log.Error($"[HikvisionController:SendFacesFromControllerToAcs] Face of employee with Id {face.Owner} was not sent to acs!");
                        continue;
                    }

                    PluginContext.Log.Info($"[HikvisionController:SendFacesFromControllerToAcs] Face of employee with Id {face.Owner} was successfully sent to acs!");

                    successfullyCounter++;
                }
                catch (WebException we)
                {
                    PluginContext.Log.Error($"[HikvisionController:SendFacesFromControllerToAcs] Error {we}");
                }
            }

            PluginContext.Log.Info($"[HikvisionController:SendFacesFromControllerToAcs] {successfullyCounter} faces from controller {_controllerSettings.Ip} was sent to acs!");
        }

        /// <summary>
        /// Pages through the device's user list 30 at a time and returns every EmployeeNo, which
        /// this class treats as the card. Each page uses a new SearchID, moves the position forward
        /// by the number of matches returned, and records TotalMatches; the loop stops once the
        /// collected count reaches that total. For 70 users the pages bring 30, 30 and 10, the
        /// position goes 30, 60, 70, and the loop ends at 70 of 70.
        /// </summary>
        private IEnumerable<string> GetEmployeesFromController(Client client)
        {
            var pageSize = 30;
            var searchPosition = 0;
            var totalMatches = 0;

            var cards = new List<string>();

            do
            {
                var payload = new SearchEmp
                {
                    UserInfoSearchCond = new UserInfoSearchCond
                    {
                        SearchID = Guid.NewGuid().ToString(),
                        MaxResults = pageSize,
                        SearchResultPosition = searchPosition
                    }
                };

                var searchResult = client.SearchEmployee(payload);

                // A null response or user list ends paging early, so the result is never null but
                // may be empty or partial.
                if (searchResult == null || searchResult.UserInfoSearch == null || searchResult.UserInfoSearch.UserInfo == null) break;

                searchPosition += searchResult.UserInfoSearch.NumOfMatches;

                totalMatches = searchResult.UserInfoSearch.TotalMatches;

                var cardsOnController = searchResult.UserInfoSearch.UserInfo.Select(r => r.EmployeeNo);

                PluginContext.Log.Info(
                    $"[HikvisionController:GetEmployeesFromController] Collected cards from controller: {cardsOnController.Count()}, searchPosition: {searchPosition}, totalMatches: {totalMatches}");

                cards = cards.Concat(cardsOnController).ToList();

                // A half-second pause follows each page, including the last.
                Thread.Sleep(500);
            }
            while (cards.Count() < totalMatches);

            PluginContext.Log.Info($"[HikvisionController:GetEmployeesFromController] Total collected cards from controller: {cards.Count()}");

            return cards;
        }

        /// <summary>
        /// Builds a FaceModel for each employee with a card whose face-library query returns at
        /// least one match. Only the first match is used: its template comes from ModelData, and
        /// its image is downloaded from FaceURL and encrypted with the card as key, the same form
        /// the cache stores.
        /// </summary>
        private IEnumerable<FaceModel> GetFacesFromController(Client client, IEnumerable<Employee> employees)
        {
            var faces = new List<FaceModel>();

            foreach (var employee in employees)
            {
                // A face is held under its employee's card, so an employee without one has none there.
                if (string.IsNullOrEmpty(employee.Card)) continue;

                var imgRequest = new Img
                {
                    SearchResultPosition = 0,
                    MaxResults = 30,
                    FaceLibType = "blackFD",
                    FDID = "1",
                    FPID = employee.Card
                };

                var imgResult = client.GetImg(imgRequest);

                if (imgResult == null || imgResult.MatchList == null || !imgResult.MatchList.Any()) continue;

                PluginContext.Log.Info($"[HikvisionController:GetFacesFromController] Found image for employee with card {employee.Card}");

                var img = client.DownloadImg(imgResult.MatchList[0].FaceURL);

                var encryptedImg = HelperScaner.EncryptString(img, employee.Card);

                var face = new FaceModel
                {
                    Face = imgResult.MatchList[0].ModelData,
                    Owner = employee.Id,
                    FaceImg = encryptedImg
                };

                faces.Add(face);
            }

            PluginContext.Log.Info($"[HikvisionController:GetFacesFromController] Total collected faces from controller: {faces.Count()}");

            return faces;
        }

        /// <summary>
        /// Disposes the listener created in the constructor, if there is one, and logs the
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            Listener?.Dispose();
            PluginContext.Log.Info("[HikvisionController] Disposed");
        }
    }
}
