// Stand-in for the Hikvision device network SDK wrapper (CHCNetSDK). Login opens a TCP connection to the
// device's SDK port and fails as the SDK does when nothing answers; the alarm channel and message callback
// are kept per login. No device stand-in speaks the SDK protocol: the alarms come from a folder instead, named by
// the appSettings key "HikvisionAlarmFolder". Each file put there is one card read at the last device logged in
// (the file's text is the card number): the file is taken away and an access-control alarm goes to the callback.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public static class CHCNetSDK
{
    public const int COMM_ALARM_ACS = 0x5002;
    public const uint NET_DVR_NETWORK_FAIL_CONNECT = 7;

    private static readonly Dictionary<int, TcpClient> _logins = new Dictionary<int, TcpClient>();
    private static uint _lastError;
    private static MSGCallBack _callback;
    private static Thread _alarms;
    private static string _lastIp;

    public delegate void MSGCallBack(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser);

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_DEVICEINFO_V30
    {
        public int byStartChan;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_SETUPALARM_PARAM
    {
        public uint dwSize;
        public byte byLevel;
        public byte byAlarmInfoType;
        public byte byDeployType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_ALARMER
    {
        public int lUserID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_TIME
    {
        public int dwYear;
        public int dwMonth;
        public int dwDay;
        public int dwHour;
        public int dwMinute;
        public int dwSecond;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_IPADDR
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sIpV4;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_ACS_EVENT_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] byCardNo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_ACS_ALARM_INFO
    {
        public uint dwSize;
        public uint dwMajor;
        public uint dwMinor;
        public NET_DVR_TIME struTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sNetUser;
        public NET_DVR_IPADDR struRemoteHostAddr;
        public NET_DVR_ACS_EVENT_INFO struAcsEventInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_LOG_V30
    {
        public uint dwMajorType;
        public uint dwMinorType;
    }

    /// <summary>
    /// Here this call does nothing and always returns true; the Hikvision SDK initialises its
    /// runtime in this call.
    /// </summary>
    public static bool NET_DVR_Init()
    {
        return true;
    }

    public static uint NET_DVR_GetLastError()
    {
        return _lastError;
    }

    /// <summary>
    /// Returns the login's handle, or -1 when the device's port does not answer.
    /// </summary>
    public static int NET_DVR_Login_V30(string sDVRIP, int wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
    {
        // The user name and password are ignored, and lpDeviceInfo is left as it was passed in.
        // The SDK instead rejects a wrong password and fills in the device information on login.
        var client = new TcpClient();
        try
        {
            if (!client.ConnectAsync(sDVRIP, wDVRPort).Wait(TimeSpan.FromSeconds(5)))
                throw new SocketException();
        }
        catch (Exception)
        {
            client.Dispose();
            _lastError = NET_DVR_NETWORK_FAIL_CONNECT;
            return -1;
        }
        lock (_logins)
        {
            var id = _logins.Count;
            _logins[id] = client;
            _lastIp = sDVRIP;
            return id;
        }
    }

    public static int NET_DVR_SetupAlarmChan_V41(int lUserID, ref NET_DVR_SETUPALARM_PARAM lpSetupParam)
    {
        lock (_logins)
            return _logins.ContainsKey(lUserID) ? lUserID : -1;
    }

    public static bool NET_DVR_SetDVRMessageCallBack_V50(int iIndex, MSGCallBack fMessageCallBack, IntPtr pUser)
    {
        _callback = fMessageCallBack;
        lock (_logins)
        {
            if (_alarms == null)
            {
                _alarms = new Thread(WatchAlarms) { IsBackground = true };
                _alarms.Start();
            }
        }
        return true;
    }

    public static bool NET_DVR_CloseAlarmChan_V30(int lAlarmHandle)
    {
        lock (_logins)
            return _logins.ContainsKey(lAlarmHandle);
    }

    public static bool NET_DVR_Logout(int lUserID)
    {
        lock (_logins)
        {
            if (!_logins.TryGetValue(lUserID, out var client))
                return false;
            client.Dispose();
            return _logins.Remove(lUserID);
        }
    }

    /// <summary>
    /// Here this does nothing, so the logins and the alarm thread stay alive; the SDK releases its
    /// resources in this call.
    /// </summary>
    public static bool NET_DVR_Cleanup()
    {
        return true;
    }

    private static void WatchAlarms()
    {
        var folder = ConfigurationManager.AppSettings["HikvisionAlarmFolder"];
        while (!string.IsNullOrEmpty(folder))
        {
            foreach (var file in Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f) : Enumerable.Empty<string>())
            {
                var card = File.ReadAllText(file).Trim();
                File.Delete(file);
                Alarm(card);
            }
            Thread.Sleep(200);
        }
    }

    /// <summary>A card authenticated now (major 5, minor 1), as the device reports it.</summary>
    private static void Alarm(string card)
    {
        var now = DateTime.Now;
        var info = new NET_DVR_ACS_ALARM_INFO
        {
            dwMajor = 5,
            dwMinor = 1,
            struTime = new NET_DVR_TIME { dwYear = now.Year, dwMonth = now.Month, dwDay = now.Day, dwHour = now.Hour, dwMinute = now.Minute, dwSecond = now.Second },
            sNetUser = new byte[16],
            struRemoteHostAddr = new NET_DVR_IPADDR { sIpV4 = _lastIp },
            struAcsEventInfo = new NET_DVR_ACS_EVENT_INFO { byCardNo = Encoding.ASCII.GetBytes(card.PadRight(32, '\0').Substring(0, 32)) },
        };
        info.dwSize = (uint)Marshal.SizeOf(info);
        var buffer = Marshal.AllocHGlobal((int)info.dwSize);
        try
        {
            Marshal.StructureToPtr(info, buffer, false);
            var alarmer = new NET_DVR_ALARMER { lUserID = _logins.Count - 1 };
            _callback?.Invoke(COMM_ALARM_ACS, ref alarmer, buffer, info.dwSize, IntPtr.Zero);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
}
