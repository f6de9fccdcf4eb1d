/*
 * Connects to an access-control device through the native SDK and turns its card-swipe alarms into
 * CardRolled events. The constructor logs in, which initializes the SDK and, on success, arms an
 * alarm channel and registers MsgCallback. The SDK then calls MsgCallback, which hands
 * access-control alarms to ProcessCommAlarmACS. That method reads the card and event time, asks
 * the device's web interface whether the matching record is a check-in, and raises CardRolled.
 * Dispose releases the shared login and alarm handles in reverse order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Biometric.ApiClient.Models;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Models;
using Biometric.External.FaceHelper;
using Newtonsoft.Json;


namespace Biometric.Back.TimeControl
{
    public class ScanerWorker : IDisposable
    {
        /// <summary>
        /// -1 means not logged in; Login stores the SDK handle here and Dispose resets it after
        /// logout.
        /// </summary>
        private int m_lUserID = -1;
        private int m_lAlarmHandle = -1;
        /// <summary>
        /// Keeping the delegate in a field keeps it reachable while native code may still call it.
        /// </summary>
        private CHCNetSDK.MSGCallBack _reference;
        HikvisonControllerConnectionProperties _deviceSetting;
        /// <summary>
        /// Raised inside the SDK callback with the card number and true for a check-in, false
        /// otherwise.
        /// </summary>
        public Action<string, bool> CardRolled;

        public ScanerWorker(HikvisonControllerConnectionProperties deviceSettings)
        {
            _deviceSetting = deviceSettings;
            // The result of Login is not checked; on failure m_lUserID stays negative, no listener
            // is set up and Dispose skips logout.
            Login();
            NLogger.Log.Info($"[ScannerWorker] Configured for controller {_deviceSetting.Ip}:{_deviceSetting.WebPort}");
        }

        bool Login()
        {
            _reference = new CHCNetSDK.MSGCallBack(MsgCallback);
            CHCNetSDK.NET_DVR_Init();
            CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
            m_lUserID = CHCNetSDK.NET_DVR_Login_V30(_deviceSetting.Ip, _deviceSetting.ApiPort, _deviceSetting.Login, _deviceSetting.Pass, ref DeviceInfo);
            
            // A negative handle means the login failed; the SDK's last error code is logged
            // instead.
            if (m_lUserID < 0)
            {
                var code = CHCNetSDK.NET_DVR_GetLastError();
                NLogger.Log.Error($"[ScannerWorker:Login] Login error code: {code}");
                return false;
            }
            NLogger.Log.Info("[ScannerWorker:Login] Successful login");
            ConnectListener();
            return true;
        }

        void ConnectListener()
        {
            try 
            {
                CHCNetSDK.NET_DVR_SETUPALARM_PARAM struAlarmParam = new CHCNetSDK.NET_DVR_SETUPALARM_PARAM();
                // The SDK expects dwSize to hold the marshalled size of the structure.
                struAlarmParam.dwSize = (uint)Marshal.SizeOf(struAlarmParam);
                struAlarmParam.byLevel = 1; //0- level 1, 1 - level 2
                struAlarmParam.byAlarmInfoType = 1;
                struAlarmParam.byDeployType = 1; //0-bypolling alarm report; 1-real-time alarm report
                var result = CHCNetSDK.NET_DVR_SetupAlarmChan_V41(m_lUserID, ref struAlarmParam);
                // A negative return means arming failed; m_lAlarmHandle then stays -1 and no
                // callback is registered.
                if (result < 0)
                {
                    var code = CHCNetSDK.NET_DVR_GetLastError();
                    NLogger.Log.Error($"[ScannerWorker:ConnectListener] Setup alarm chan error: {code}");
                    return;
                }

                NLogger.Log.Info("[ScannerWorker:ConnectListener] Setup alarm chan succeed");
                m_lAlarmHandle = result;

                _reference = new CHCNetSDK.MSGCallBack(MsgCallback);
                // Registers at callback index 0; Dispose clears the same index by passing null.
                if (!CHCNetSDK.NET_DVR_SetDVRMessageCallBack_V50(0, _reference, IntPtr.Zero))
                {
                    NLogger.Log.Error($"[ScannerWorker:ConnectListener] MsgCallback not connected!");
                    return;
                }
                NLogger.Log.Info("[ScannerWorker:ConnectListener] MsgCallback connected");

                return;
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[ScannerWorker:ConnectListener] Error: {ex}");
            }
        }

        void MsgCallback(int lCommand, ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            try
            {
                // Every command other than an access-control alarm is ignored.
                switch (lCommand)
                {
                    case CHCNetSDK.COMM_ALARM_ACS:
                        ProcessCommAlarmACS(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so none escape into the native caller.
                NLogger.Log.Error($"[ScannerWorker:MsgCallback] Error: {ex}");
            }
        }

        private void ProcessCommAlarmACS(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            try
            {
                NLogger.Log.Info("[ScannerWorker:ProcessCommAlarmACS]");
                CHCNetSDK.NET_DVR_ACS_ALARM_INFO struAcsAlarmInfo = new CHCNetSDK.NET_DVR_ACS_ALARM_INFO();

                // Copies the alarm data the SDK passed by pointer into a managed structure.
                struAcsAlarmInfo = (CHCNetSDK.NET_DVR_ACS_ALARM_INFO)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_ACS_ALARM_INFO));

                CHCNetSDK.NET_DVR_LOG_V30 struFileInfo = new CHCNetSDK.NET_DVR_LOG_V30();
                struFileInfo.dwMajorType = struAcsAlarmInfo.dwMajor;
                struFileInfo.dwMinorType = struAcsAlarmInfo.dwMinor;
                char[] byTime = new char[256];
                string strTimeInfo = new string(byTime).TrimEnd('\0');
                string strInfo = null;

                strInfo = strTimeInfo;

                string strIP = Encoding.UTF8.GetString(struAcsAlarmInfo.sNetUser).TrimEnd('\0');
               
                // TrimEnd only drops trailing zeros, so this loop cuts at the first zero byte:
                // bytes "ab", 0, "cd", 0, 0 give "ab" rather than "ab\0cd".
                for (int i = 0; i < struAcsAlarmInfo.sNetUser.Length; i++)
                {
                    if (struAcsAlarmInfo.sNetUser[i] == 0)
                    {
                        strIP = strIP.Substring(0, i);
                        break;
                    }
                }


                // Year is right-aligned to four characters; month, hour, minute and second are
                // zero-padded to two digits, and the day is not padded, so 7:05:03 prints as
                // 07:05:03.
                strInfo = string.Format("{0} time:{1,4}-{2:D2}-{3} {4:D2}:{5:D2}:{6:D2}, [{7}]({8})", strTimeInfo,
                        struAcsAlarmInfo.struTime.dwYear, struAcsAlarmInfo.struTime.dwMonth, struAcsAlarmInfo.struTime.dwDay,
                        struAcsAlarmInfo.struTime.dwHour, struAcsAlarmInfo.struTime.dwMinute, struAcsAlarmInfo.struTime.dwSecond,
                        struAcsAlarmInfo.struRemoteHostAddr.sIpV4, strIP);
                if (struAcsAlarmInfo.struAcsEventInfo.byCardNo[0] != 0)
                {
                    strInfo += "+Card Number:" + Encoding.UTF8.GetString(struAcsAlarmInfo.struAcsEventInfo.byCardNo).TrimEnd('\0');
                }
                NLogger.Log.Info($"[ScannerWorker:ProcessCommAlarmACS] {strInfo}");
                var card = Encoding.UTF8.GetString(struAcsAlarmInfo.struAcsEventInfo.byCardNo).TrimEnd('\0');
                NLogger.Log.Info($"[ScannerWorker:ProcessCommAlarmACS] Card: {card}");

                // A swipe without a card number raises nothing.
                if (String.IsNullOrEmpty(card))
                    return;

                // Rebuilds the device's local event time as text and parses it with
                // DateTime.Parse, which follows the current culture's rules.
                var eventTime = DateTime.Parse(string.Format("{0,4}-{1:D2}-{2} {3:D2}:{4:D2}:{5:D2}",
                    struAcsAlarmInfo.struTime.dwYear, struAcsAlarmInfo.struTime.dwMonth, struAcsAlarmInfo.struTime.dwDay,
                    struAcsAlarmInfo.struTime.dwHour, struAcsAlarmInfo.struTime.dwMinute, struAcsAlarmInfo.struTime.dwSecond));
                // Any exception from the device query, including the break-button case, lands in
                // the catch below, so CardRolled is not raised for that swipe.
                bool isCheckIn = GetLastEventFromController(card, eventTime);

                CardRolled?.Invoke(card, isCheckIn);
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[ScannerWorker:ProcessCommAlarmACS] Error: {ex}");
            }
        }

        private bool GetLastEventFromController(string card, DateTime eventDate)
        {
            // A new web client is built for each swipe, using the web port rather than the SDK
            // port Login uses.
            Client client = new Client(_deviceSetting.Ip, _deviceSetting.WebPort, _deviceSetting.Login, _deviceSetting.Pass);

            // Searches the device log for this card within ten seconds either side of the swipe,
            // at most 10 results; K appends the local UTC offset, so a swipe at 12:00:00 searches
            // 11:59:50 to 12:00:10.
            var data = new AcsEvent()
            {
                AcsEventCond = new AcsEventCond()
                {
                    SearchID = Guid.NewGuid().ToString(),
                    SearchResultPosition = 0,
                    Major = 0,
                    Minor = 0,
                    MaxResults = 10,

                    StartTime = new DateTimeOffset(eventDate.AddSeconds(-10), TimeZoneInfo.Local.GetUtcOffset(eventDate)).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss''K"),
                    EndTime = new DateTimeOffset(eventDate.AddSeconds(10), TimeZoneInfo.Local.GetUtcOffset(eventDate)).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss''K"),
                    CardNo = card ?? ""
                }
            };
            string req = JsonConvert.SerializeObject(data);
            NLogger.Log.Info("[ScannerWorker:GetLastEventFromController] Sending AcsEvent request to scanner -\n " + req);

            AcsEventResponse response = client.GetEvent(req);
            NLogger.Log.Info("[ScannerWorker:GetLastEventFromController] AcsEvent response: -\n" + JsonConvert.SerializeObject(response));

            bool isCheckInEvent;
            try
            {
                // The last returned record decides: "checkIn" gives true and any other status
                // gives false.
                isCheckInEvent = response.AcsEvent.InfoList.Last().AttendanceStatus == "checkIn";
                // Break statuses are rejected rather than counted as a check-out.
                if (response.AcsEvent.InfoList.Last().AttendanceStatus == "breakIn" ||
                    response.AcsEvent.InfoList.Last().AttendanceStatus == "breakOut")
                    throw new Exception("$The breakIn or breakOut button was pressed! The attendance will not be processed");
            }
            catch (Exception ex)
            {
                // Any failure here, such as an empty list for Last, a missing field or the break
                // rejection, is rethrown wrapped with the original exception text.
                throw new Exception($"Failed to parse scanner event response! {ex}");
            }

            return isCheckInEvent;
        }

        public void Dispose()
        {
            // Teardown runs in reverse of setup: alarm channel, callback, login, then
            // NET_DVR_Cleanup to match NET_DVR_Init.
            if (m_lAlarmHandle >= 0)
            {
                CHCNetSDK.NET_DVR_CloseAlarmChan_V30(m_lAlarmHandle);
                // Resetting to -1 keeps a second Dispose from closing the same channel again.
                m_lAlarmHandle = -1;
            }
            CHCNetSDK.NET_DVR_SetDVRMessageCallBack_V50(0, null, IntPtr.Zero);
            if (m_lUserID >= 0)
            {
                CHCNetSDK.NET_DVR_Logout(m_lUserID);
                m_lUserID = -1;
            }
            CHCNetSDK.NET_DVR_Cleanup();
            NLogger.Log.Info("[ScannerWorker] Disposed");
        }
    }
}
