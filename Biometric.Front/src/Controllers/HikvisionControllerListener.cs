/*
 * Receives access events pushed by a Hikvision face terminal over HTTP and turns them into
 * biometric events for the subscribed auth and time-control services. The constructor starts an
 * HttpListener and a background loop. The loop answers each request at once, then hands the body
 * to ProccessRequest. ProccessRequest cuts the JSON part out of the multipart body, matches the
 * card to a front user and a cached employee, and raises EmployeeCardRolled. Reconnect tells the
 * device to push its notifications to this listener's address and ApiPort. Dispose cancels the
 * loop and stops the server.
 */
using Biometric.ApiClient.Models;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Models;
using Biometric.Front.Cache;
using Biometric.Front.DTOs;
using Biometric.Front.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Front.Controllers
{
    public class HikvisionControllerListener : BaseControllerListener
    {
        /// <summary>
        /// Source of employees; ProccessRequest matches the front user's Id against each employee's
        /// ExtId.
        /// </summary>
        private DataCache _cache;

        /// <summary>
        /// Started in the constructor and stopped only in Dispose; the listen loop awaits it for
        /// every request.
        /// </summary>
        private HttpListener _server;
        /// <summary>
        /// Read from settings; used both for the local prefix and as the address the device is told
        /// to post to in Reconnect.
        /// </summary>
        private string _address;

        private HikvisonControllerConnectionProperties _connection;
        /// <summary>
        /// Cancelled in Dispose; the loop checks it only between requests.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        private HikvisionController _controller;

        public HikvisionControllerListener(HikvisionController controller, HikvisonControllerConnectionProperties deviceSetting, DataCache cache)
        {
            _cache = cache;
            _connection = deviceSetting;
            _controller = controller;
            _cancelTokenSource = new CancellationTokenSource();
            // The same address and ApiPort are used for the prefix here and for the notification
            // target in Reconnect, so both must agree for events to arrive.
            _address = Properties.Settings.Default.FaceScannerListenerIp;

            try
            {
                _server = new HttpListener();
                // HttpListener prefixes must end with a slash, and the trailing "/" also matches
                // the notification Url "/" set in Reconnect.
                _server.Prefixes.Add($"http://{_address}:{_connection.ApiPort}/");
                _server.Start();
            }
            catch (HttpListenerException hex)
            {
                var windowsTokenIdentifier = WindowsIdentity.GetCurrent().Name;
                PluginContext.Log.Error($"[HikvisionControllerListener] Failed to start controller listener on {_address}:{_connection.ApiPort}. Try running the \"netsh http add urlacl url=http://{_address}:{_connection.ApiPort}/ user={windowsTokenIdentifier}\"command in cmd as an administrator.");
                throw hex;
            }

            // Fire-and-forget; the constructor returns while the loop keeps running on a pool
            // thread.
            Task.Run(() => Listen(_cancelTokenSource.Token));
            // Both handlers receive every event raised by ProccessRequest, in the order they are
            // added here.
            EmployeeCardRolled += BiometricPlugin.FrontAuthService.OnCardRolled;
            EmployeeCardRolled += BiometricPlugin.TimeControlService.OnCardRolled;
            PluginContext.Log.Info($"[HikvisionControllerListener] Controller listener server start on {_address}:{_connection.ApiPort}");
        }

        /// <summary>
        /// Слушает сервер на предмет прихода запросов от ридера, обрабатывает запросы.
        /// </summary>
        /// <param name="cancellationToken">Токен отмены.</param>
        private async Task Listen(CancellationToken cancellationToken)
        {
            // Слушает запросы пока сервер не закрыт.
            while (!cancellationToken.IsCancellationRequested)
            {
                // After Dispose stops the server, this pending wait ends, because the cancellation
                // check only runs between requests.
                var context = await _server.GetContextAsync();
                // Stays BadRequest only if reading the body fails; a readable body is always
                // answered with OK, whatever processing later finds.
                var statusCode = HttpStatusCode.BadRequest;
                string requestBody;
                try
                {
                    var request = context.Request;
                    requestBody = new StreamReader(request.InputStream).ReadToEnd();
                    statusCode = HttpStatusCode.OK;
                }
                catch (Exception ex)
                {
                    statusCode = HttpStatusCode.BadRequest;
                    PluginContext.Log.Error($"[HikvisionControllerListener:Listen] Error on get event from controller: {ex}");
                    SentryProvider.Capture(ex);
                    // The finally block still runs before continue, so the device gets its 400
                    // reply and the body is never processed.
                    continue;
                }
                finally
                {
                    // The reply is sent and closed before processing, so a slow or failing
                    // ProccessRequest never delays or changes the device's response.
                    context.Response.Headers.Clear();
                    context.Response.SendChunked = false;
                    context.Response.StatusCode = (int)statusCode;
                    context.Response.Headers.Add("Server", string.Empty);
                    context.Response.Headers.Add("Date", string.Empty);
                    context.Response.Close();
                }

                // Runs on the loop's thread, so the next request is not accepted until this call
                // and the event handlers return.
                ProccessRequest(requestBody);
            }
        }

        /// <summary>
        /// Обработать запрос
        /// </summary>
        /// <param name="requestBody">Тело запроса</param>
        private void ProccessRequest(string requestBody)
        {
            if (requestBody == null || requestBody == string.Empty)
            {
                return;
            }

            try
            {
                // The body is multipart and the JSON is not located by headers. Start 5 characters
                // before "ipAddress" and then jump to the next "{". For example, "ipAddress" at 40
                // gives 35. If "ipAddress" is absent, -1 - 5 = -6 makes Substring throw, which the
                // catch below logs.
                var indexOf = requestBody.IndexOf("ipAddress") - 5;
                var json = requestBody.Substring(indexOf);
                var indexOfClosedBracket = json.IndexOf("{");
                json = json.Substring(indexOfClosedBracket);
                // Ends the JSON two characters before the boundary marker, so everything from
                // those characters onward is dropped.
                var indexOfEndBoundary = json.IndexOf("MIME_boundary") - 2;
                json = json.Substring(0, indexOfEndBoundary);
                var acsEvent = JsonConvert.DeserializeObject<AccessControllerEventRoot>(json);
                if (acsEvent == null || acsEvent.DateTime == null)
                {
                    return;
                }

                // Although CardNo is checked, the user lookup below matches on EmployeeNoString.
                if (acsEvent.AccessControllerEvent.CardNo == null)
                {
                    PluginContext.Log.Info($"[HikvisionControllerListener:ProccessRequest] Event recived, but there is no card number");
                    return;
                }

                PluginContext.Log.Info($"[HikvisionControllerListener:ProccessRequest] event: {JsonConvert.SerializeObject(acsEvent)}");

                // A front user's Card is compared with the terminal's employee number string; a
                // null number matches nobody and ends in the exception below.
                var user = PluginContext
                    .Operations
                    .GetUsers()
                    .FirstOrDefault(u => acsEvent.AccessControllerEvent.EmployeeNoString != null && u.Card == acsEvent.AccessControllerEvent.EmployeeNoString);
                if (user == null)
                {
                    throw new Exception($"User with card {acsEvent.AccessControllerEvent.EmployeeNoString} not found in front api!");
                }

                var employee = _cache.Employees.FirstOrDefault(e => e.ExtId == user.Id);
                if (employee == null)
                {
                    throw new Exception($"Employee with external id {user.Id} not found on biometric server!");
                }

                // Face events are processed only when the current module is one of the face
                // modules; otherwise the operator is warned and the event is dropped.
                if (!BiometricPlugin.FaceModuleIds.Contains(BiometricPlugin.CurrentModuleId))
                {
                    PluginContext.Operations.AddWarningMessage(Resources.WrongPlugin, Resources.ProductName);
                    throw new Exception(Resources.WrongPlugin);
                }

                PluginContext.Log.Info($"[HikvisionControllerListener:ProccessRequest] Employee found! Id: {employee.Id}, external id: {employee.ExtId}");

                // Break buttons are ignored here, so neither the auth nor the time-control
                // services see them.
                if (acsEvent.AccessControllerEvent.AttendanceStatus == "breakIn" ||
                    acsEvent.AccessControllerEvent.AttendanceStatus == "breakOut")
                {
                    PluginContext.Log.Warn($"[HikvisionControllerListener:ProccessRequest] The breakIn or breakOut button was pressed! The attendance will not be processed!");
                    return;
                }
                else
                {
                    // checkIn gives true, checkOut gives false, and any other status, including
                    // none, gives null, so handlers must accept an undecided direction.
                    var isOpen = acsEvent.AccessControllerEvent.AttendanceStatus == "checkIn"
                        ? true
                        : acsEvent.AccessControllerEvent.AttendanceStatus == "checkOut"
                            ? false
                            : (bool?)null;

                    var result = new BiometricEventDTO
                    {
                        Employee = employee,
                        BiometricType = BiometricType.Face,
                        DateTime = acsEvent.DateTime,
                        IsOpenAction = isOpen,
                        Controller = _controller.GetController()
                    };
                    EmployeeCardRolled?.Invoke(result);
                }
            }
            catch (Exception ex)
            {
                // Every failure above, including parse errors and a missing user or employee, ends
                // here, so one bad event never stops the listen loop.
                PluginContext.Log.Error($"[HikvisionControllerListener:ProccessRequest] Error: {ex}");
                SentryProvider.Capture(ex);
            }
        }

        /// <summary>
        /// Перезапустить слушатель
        /// </summary>
        public override void Reconnect()
        {
            // The device API is reached on WebPort, while the notifications it sends come back on
            // ApiPort.
            var client = new Client(_connection.Ip, _connection.WebPort, _connection.Login, _connection.Pass);
            // Asks the device to post JSON events over plain HTTP to path "/" on this listener's
            // address and port, with no authentication.
            var event1 = new XmlNotificationListenerRoot
            {
                HttpHostNotification = new System.Collections.Generic.List<XmlNotificationListener> { new XmlNotificationListener
                {
                    Id = 1,
                    Url = "/",
                    ProtocolType = "HTTP",
                    ParameterFormatType = "JSON",
                    AddressingFormatType = "ipaddress",
                    IpAddress = _address,
                    PortNo = _connection.ApiPort,
                    HttpAuthenticationMethod = string.Empty
                } }
            };

            var result = client.SetNotififcationListener(event1);
            if (!result)
            {
                PluginContext.Log.Error("[HikvisionControllerListener:Reconnect] Error ocured while listener setup on controller");
                return;
            }
            // The connection test runs only after the listener setting was accepted; its result is
            // only logged, not retried.
            result = client.CheckNotififcationListenerConnection(event1);
            if (!result)
            {
                PluginContext.Log.Error("[HikvisionControllerListener:Reconnect] Сontroller is not connected to listener!");
            }
            else
            {
                PluginContext.Log.Info("[HikvisionControllerListener:Reconnect] Listener connected!");
            }
        }

        /// <summary>
        /// Освобождение ресурсов слушателя и остановка веб-сервера
        /// </summary>
        public override void Dispose()
        {
            // Cancel first so the loop will not wait for another request once Stop ends the
            // current wait.
            _cancelTokenSource.Cancel();
            _server.Stop();
            _address = null;
            _cache = null;
            _cancelTokenSource.Dispose();
            PluginContext.Log.Info("[HikvisionControllerListener] Disposed");
        }
    }
}
