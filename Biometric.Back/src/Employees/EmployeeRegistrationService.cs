/*
 * Registers a user as an employee on every Hikvision controller known to the biometric API and on
 * the biometric server, and later removes that employee again. Registration first makes sure the
 * user has a card number, pushes a person and then a card to each reachable controller, and
 * creates a server employee only if the cached employee list has no live entry with that card.
 * Deletion removes the person from each reachable controller, deletes the server face record,
 * refreshes the cache, and deletes the server employee once no live face or finger records remain.
 * Both public methods read and refresh the shared EmployeeDataLoader.Instance cache.
 */
using System;
using System.Linq;
using System.Net;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Resto.Data;
using Resto.Framework.Data;
using Biometric.Back.Helpers;
using Biometric.DeviceClient;

namespace Biometric.Back.Employees
{
    public class EmployeeRegistrationService : IDisposable
    {
        /// <summary>
        /// Sent as the Org of every employee that RegisterEmployeeWithFace creates on the server.
        /// </summary>
        private int _organizationId;
        /// <summary>
        /// Supplies the controller list, org units and zones, and performs the server-side post and
        /// delete calls for both public methods.
        /// </summary>
        private BiometricApiClient _apiClient;

        public EmployeeRegistrationService(BiometricApiClient BiometricApiClient, int organizationId)
        {
            _apiClient = BiometricApiClient;
            _organizationId = organizationId;
            NLogger.Log.Info($"[EmployeeRegistrationService] Created with organizationId {organizationId}");
        }

        /// <summary>
        /// The callback runs once for each controller that accepts both the person and the card, so
        /// it can run several times or not at all. The server-side step still runs when every
        /// controller fails.
        /// </summary>
        public void RegisterEmployeeWithFace(Action markUserAsCreated, User user)
        {
            // The card slip doubles as the device employee number and the server card, so a user
            // without one is given a new number first.
            if (user.AuthCard == null || string.IsNullOrEmpty(user.AuthCard.Slip))
            {
                Helper.NewCardNumber(user);
                // The user is reloaded by Id so that the card assigned by NewCardNumber is visible
                // on the instance used below.
                user = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => u.Id == user.Id);
            }

            var controllers = _apiClient.GetControllers()
                    .Where(c => c.ControllerModel == ControllerModelEnum.hikvision);

            foreach (var controller in controllers)
            {
                var successful = SendEmployeeToOnlineControllers(controller, user);
                if (!successful)
                {
                    NLogger.Log.Error($"[EmployeeRegistrationService:RegisterEmployeeWithFace] Failed to sent employee with card " +
                        $"{user.AuthCard.Slip} to controller");
                    continue;
                }

                BiometricPlugin.NotificationService.Notify($"{user.NameLocal} {Properties.Resources.EmployeeInScaner}");
                
                markUserAsCreated?.Invoke();
            }

            // Only a non-deleted server employee with the same card counts as existing, so a
            // second registration does not post a duplicate.
            var employeeToPost = EmployeeDataLoader.Instance.Employees
                    .FirstOrDefault(e => !e.IsDeleted && e.Card == user.AuthCard.Slip);
            if(employeeToPost == null)
            {
                var orgUnits = _apiClient.GetOrgUnit();
                var zones = _apiClient.GetZone();
                // Users with departments are allowed every org unit whose ExtKey matches one of
                // those department ids. Otherwise they get only the unit whose ExtKey equals the
                // server guid, which is parsed from Helper.GetServerGuid.
                if (user.AssignedToDepartments != null && user.AssignedToDepartments.Count() != 0)
                    orgUnits = orgUnits.Where(u => user.AssignedToDepartments.Any(d => d.Id == u.ExtKey)).ToList();
                else
                    orgUnits = orgUnits.Where(u => u.ExtKey == Guid.Parse(Helper.GetServerGuid())).ToList();

                // Guid.Empty stays as the default unit unless a preferred department with a
                // non-empty id is set.
                Guid defaultUnit = Guid.Empty;
                if (user.PreferredDepartment != null && user.PreferredDepartment.Id != Guid.Empty)
                    defaultUnit = user.PreferredDepartment.Id;

                employeeToPost = new Employee()
                {
                    Card = user.AuthCard.Slip,
                    ExtId = user.Id,
                    DefaultUnitId = defaultUnit,
                    IsDeleted = false,
                    Org = _organizationId,
                    AllowedUnits = orgUnits.Select(u => u.Id).ToList(),
                    AllowedZones = zones.Select(u => u.Id).ToList()
                };

                var result = _apiClient.TryPostEmployee(employeeToPost);
                // Throwing here leaves the controller writes above in place, and the cache refresh
                // below is skipped.
                if (!result)
                {
                    throw new Exception($"Failed to sent employee with card {employeeToPost.Card} from controller to acs! Employee: {Newtonsoft.Json.JsonConvert.SerializeObject(employeeToPost)}");
                }
                NLogger.Log.Info($"[EmployeeRegistrationService:RegisterEmployeeWithFace] Employee with card {employeeToPost.Card} was sent from controller to acs");
            }

            // Refreshes the shared cache so that later lookups by card or ExtId see the newly
            // posted employee.
            EmployeeDataLoader.Instance.UpdateAll();
        }

        /// <summary>
        /// Returns true only when the controller is reachable and accepts both the person record
        /// and the card. A false result at any step stops the remaining steps for that controller.
        /// </summary>
        private bool SendEmployeeToOnlineControllers(Controller controller, User user)
        {
            // ConnectionProperties is turned into a string and then deserialized as JSON. Because
            // the result is stored as dynamic, Ip, WebPort, Login and Pass are resolved at run
            // time.
            dynamic controllerConnectParams = Newtonsoft.Json.JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));

            var client = new Client(controllerConnectParams.Ip,
                controllerConnectParams.WebPort,
                controllerConnectParams.Login,
                controllerConnectParams.Pass);

            // A controller that does not answer is reported as a failure and gets no requests.
            var isOnline = client.ConnectDevice();
            if (!isOnline)
            {
                NLogger.Log.Warn($"[EmployeeRegistrationService:SendEmployeeToOnlineControllers] Controller {controllerConnectParams.Ip}:{controllerConnectParams.WebPort} is skipped because it is offline!");
                return false;
            }

            // A role with code "ACS" grants the person local UI rights on the device.
            var isAdmin = user.Roles.Any(r => r.Code == "ACS");

            var employee = new DeviceClient.Models.EmployeeJson
            {
                UserInfo = new DeviceClient.Models.UserInfo()
                {
                    EmployeeNo = user.AuthCard.Slip,
                    Name = user.NameLocal,
                    UserType = "normal",
                    Gender = "unknown",
                    LocalUIRight = isAdmin,
                    MaxOpenDoorTime = 0,
                    Valid = new DeviceClient.Models.Valid()
                    {
                        Enable = true,
                        BeginTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                        EndTime = new DateTime(2037, 12, 31, 23, 59, 59).ToString("yyyy-MM-ddTHH:mm:ss"),
                        TimeType = "local"
                    },
                    DoorRight = "1",
                    RightPlan = new DeviceClient.Models.RightPlan[]
                    {
                        new DeviceClient.Models.RightPlan()
                        {
                            // A single right plan grants door 1 with plan template "1", matching
                            // DoorRight "1".
                            DoorNo = 1,
                            PlanTemplateNo = "1",
                        }
                    },
                    UserVerifyMode = ""
                },
            };

            var postEmployeeResult = client.PostEmployee(employee);
            // Any status other than 200 OK counts as a failure, and no card is sent in that case.
            if (postEmployeeResult != HttpStatusCode.OK)
            {
                NLogger.Log.Error($"[EmployeeRegistrationService:SendEmployeeToOnlineControllers] Failed post employee with card {user.AuthCard.Slip} to controller {controllerConnectParams.Ip}! Error code: {postEmployeeResult}");
                return false;
            }
            else
            {
                NLogger.Log.Info($"[EmployeeRegistrationService:SendEmployeeToOnlineControllers] Employee with card {user.AuthCard.Slip} " +
                    $"was successfully sent to controller {controllerConnectParams.Ip}");
            }

            // The card number and the employee number are both the slip, which binds the card to
            // the person just posted.
            var card = new DeviceClient.Models.CardInfo.PostCard()
            {
                CardInfo = new DeviceClient.Models.CardInfo.CardInfo() { CardNo = user.AuthCard.Slip, EmployeeNo = user.AuthCard.Slip, CardType = "normalCard" }
            };
            var postCardResult = client.SendEmployeeCard(card);
            if (!postCardResult)
            {
                NLogger.Log.Error($"[EmployeeRegistrationService:SendEmployeeToOnlineControllers] Failed send employee card {user.AuthCard.Slip} to controller! Error code: {isOnline}");
                return false;
            }
            NLogger.Log.Info($"[EmployeeRegistrationService:SendEmployeeToOnlineControllers] Card {user.AuthCard.Slip} was sent to controller");

            return true;
        }

        /// <summary>
        /// The callback runs only when the server employee itself is deleted, not when controllers
        /// or faces are removed.
        /// </summary>
        public void DeleteEmployeeWithFace(Action markUserAsCreated, User user)
        {
            var controllers = _apiClient.GetControllers()
                .Where(c => c.ControllerModel == ControllerModelEnum.hikvision);

            // Controller removal is logged per controller, and its outcome does not affect the
            // server-side deletion below.
            foreach (var controller in controllers)
            {
                var successful = TryDeleteEmployeeFromOnlineController(controller, user);
                if (successful)
                {
                    NLogger.Log.Info($"[EmployeeRegistrationService:DeleteEmployeeWithFace] Employee with card {user.AuthCard.Slip} was deleted from controller {controller.Title}!");
                }
                else
                {
                    NLogger.Log.Error($"[EmployeeRegistrationService:DeleteEmployeeWithFace] Failed to delete employee with card {user.AuthCard.Slip} from controller {controller.Title}!");
                }
            }

            // The server employee is looked up by ExtId, which is the user's Id that registration
            // stores. Without a match, nothing further is deleted on the server.
            var employeeToDelete = EmployeeDataLoader.Instance.Employees
                .FirstOrDefault(e => !e.IsDeleted && e.ExtId == user.Id);
            if (employeeToDelete == null)
            {
                NLogger.Log.Error($"[EmployeeRegistrationService:DeleteEmployeeWithFace] Failed to find employee with card {user.AuthCard.Slip} on biometric server!");
                return;
            }

            // Only the first live face owned by the employee is deleted here.
            var faceToDelete = EmployeeDataLoader.Instance.Faces.
                FirstOrDefault(f => !f.IsDeleted && f.Owner == employeeToDelete.Id);
            if (faceToDelete != null)
            {
                var resultFace = _apiClient.TryDeleteFace(faceToDelete.Id);
                if (!resultFace)
                {
                    NLogger.Log.Error($"[EmployeeRegistrationService:DeleteEmployeeWithFace] Failed to delete face of employee with card {user.AuthCard.Slip} from biometric server!");
                }

                NLogger.Log.Info($"[EmployeeRegistrationService:DeleteEmployeeWithFace] Face of employee with card {user.AuthCard.Slip} was deleted from biometric server!");
            }

            // The cache is reloaded so the checks below see the face deletion just made.
            EmployeeDataLoader.Instance.UpdateAll();

            // This second lookup matches by card rather than by ExtId.
            var employeeDataStillExist = EmployeeDataLoader.Instance.Employees
                .FirstOrDefault(e => e.Card == user.AuthCard.Slip && !e.IsDeleted);

            // All returns true on an empty sequence, so an employee with no face or finger records
            // at all also qualifies for deletion.
            if (employeeDataStillExist != null &&
                EmployeeDataLoader.Instance.Faces.Where(f => f.Owner == employeeDataStillExist.Id).All(f => f.IsDeleted) &&
                EmployeeDataLoader.Instance.Fingers.Where(f => f.Owner == employeeDataStillExist.Id).All(f => f.IsDeleted))
            {
                var resultEmployee = _apiClient.TryDeleteEmployee(employeeDataStillExist.Id);
                if (resultEmployee)
                {
                    NLogger.Log.Info($"[EmployeeRegistrationService:DeleteEmployeeWithFace] Employee with card {user.AuthCard.Slip} was deleted from biometric server!");
                    markUserAsCreated?.Invoke();
                }
                else
                {
                    NLogger.Log.Error($"[EmployeeRegistrationService:DeleteEmployeeWithFace] Failed to delete employee with card {user.AuthCard.Slip} from biometric server!");
                }
            }
        }

        /// <summary>
        /// Builds the device client the same way as the registration path and asks the controller
        /// to delete the person whose employee number is the card slip.
        /// </summary>
        private bool TryDeleteEmployeeFromOnlineController(Controller controller, User user)
        {
            dynamic controllerConnectParams = Newtonsoft.Json.JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));

            var client = new DeviceClient.Client(controllerConnectParams.Ip,
                controllerConnectParams.WebPort,
                controllerConnectParams.Login,
                controllerConnectParams.Pass);

            var isOnline = client.ConnectDevice();
            if (!isOnline)
            {
                NLogger.Log.Warn($"[EmployeeRegistrationService:TryDeleteEmployeeFromOnlineController] Controller {controllerConnectParams.Ip}:{controllerConnectParams.WebPort} is skipped because it is offline!");
                // Offline controllers are logged and skipped without a delete request.
                return false;
            }

            var userInfoDetail = new DeviceClient.Models.DeleteEmp
            {
                UserInfoDelCond = new DeviceClient.Models.UserInfoDelCond()
                {
                    EmployeeNoList =
                    new DeviceClient.Models.EmployeeNoList[]
                    {
                        new DeviceClient.Models.EmployeeNoList()
                        {
                            EmployeeNo = user.AuthCard.Slip
                        }
                    }
                }
            };
            // The return value reflects only that the device was online and the request was
            // issued; the delete call's own result is not examined.
            client.DeleteEmployee(userInfoDetail);
            return true;
        }

        /// <summary>
        /// Disposing only writes a log entry; the API client passed to the constructor is not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            NLogger.Log.Info("[EmployeeRegistrationService] Disposed");
        }
    }
}
