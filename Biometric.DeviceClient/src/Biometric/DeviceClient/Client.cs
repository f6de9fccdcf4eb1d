using Biometric.DeviceClient.Models;
using Biometric.DeviceClient.Models.CardInfo;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Biometric.DeviceClient
{
    /// <summary>
    /// Synchronous face-terminal client of the plug-ins. Each call hands on to HikvisionClient and
    /// waits for it on a pool thread, so a UI thread that calls it does not deadlock. Calls whose
    /// callers read a result turn a refused request into false (or a failed status); the others
    /// let the WebException through.
    /// </summary>
    public class Client
    {
        // The statuses of the terminal's attendance keys 1 to 6, in key order.
        private static readonly string[] KeyStatuses = { "checkIn", "checkOut", "breakOut", "breakIn", "overtimeIn", "overtimeOut" };

        private readonly HikvisionClient _client;

        public Client(string ip, int port, string login, string pass)
        {
            _client = new HikvisionClient(ip, port, login, pass, 10);
        }

        public bool ConnectDevice()
        {
            return Wait(() => _client.IsDeviceOnline());
        }

        public bool PingScanner()
        {
            return ConnectDevice();
        }

        public void SyncTime()
        {
            Wait(() => _client.SetCurrentTime());
        }

        public void SetTimeControllButtonSetting()
        {
            Wait(() => _client.SetTimeControllButtonSetting());
        }

        /// <summary>
        /// Sets the key whose status the request names (checkIn is key 1, checkOut key 2, ...).
        /// </summary>
        public bool SetCheckInConfiguration(SetAttendanceStatus setAttendanceStatus)
        {
            var number = Array.IndexOf(KeyStatuses, setAttendanceStatus.Attendance.AttendanceStatus) + 1;
            return Succeeds(() => _client.SetCheckInConfiguration(setAttendanceStatus, number));
        }

        public HttpStatusCode PostEmployee(EmployeeJson employee)
        {
            // The device's refusal reaches here only as a WebException with its message.
            return Succeeds(() => _client.PostEmployee(employee)) ? HttpStatusCode.OK : HttpStatusCode.BadRequest;
        }

        public bool SendEmployeeCard(PostCard card)
        {
            return Succeeds(() => _client.SendEmployeeCard(card.CardInfo.EmployeeNo, card.CardInfo.CardNo));
        }

        public void DeleteEmployee(DeleteEmp delete)
        {
            Wait(() => _client.DeleteEmployee(delete));
        }

        public void DeleteFace(DelFaceRecord delete)
        {
            Wait(() => _client.DeleteFace(delete));
        }

        public SearchResult SearchEmployee(SearchEmp search)
        {
            return Wait(() => _client.SearchEmployee(search));
        }

        public ImgResult GetImg(Img img)
        {
            return Wait(() => _client.GetImg(img));
        }

        public string DownloadImg(string url)
        {
            return Wait(() => _client.DownloadBase64Image(url));
        }

        public string SendEmployeeFace(string face, string request)
        {
            return _client.SendEmployeeFace(face, request);
        }

        /// <summary>
        /// Searches the terminal's event log; json is an AcsEvent request.
        /// </summary>
        public AcsEventResponse GetEvent(string json)
        {
            return Wait(() => _client.GetEvent(JsonConvert.DeserializeObject<AcsEvent>(json)));
        }

        public bool SetNotififcationListener(XmlNotificationListenerRoot listener)
        {
            return Succeeds(() => _client.SetNotififcationListener(listener));
        }

        public bool CheckNotififcationListenerConnection(XmlNotificationListenerRoot listener)
        {
            return Succeeds(() => _client.CheckNotififcationListenerConnection(listener));
        }

        private static void Wait(Func<Task> call)
        {
            Task.Run(call).GetAwaiter().GetResult();
        }

        private static T Wait<T>(Func<Task<T>> call)
        {
            return Task.Run(call).GetAwaiter().GetResult();
        }

        private static bool Succeeds(Func<Task> call)
        {
            try
            {
                Wait(call);
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
