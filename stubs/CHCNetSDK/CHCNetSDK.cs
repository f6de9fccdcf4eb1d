// Stand-in for the Hikvision device network SDK wrapper (CHCNetSDK). Login opens a TCP connection to the
// device's SDK port and fails as the SDK does when nothing answers; the alarm channel and message callback
// are kept per login. No device stand-in speaks the SDK protocol, so no alarm ever arrives.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;

public static class CHCNetSDK
{
    public const int COMM_ALARM_ACS = 0x5002;
    public const uint NET_DVR_NETWORK_FAIL_CONNECT = 7;

    private static readonly Dictionary<int, TcpClient> _logins = new Dictionary<int, TcpClient>();
    private static uint _lastError;
    private static MSGCallBack _callback;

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
        return true;
    }
}
