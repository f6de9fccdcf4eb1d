/*
 * Drives a fingerprint reader through the zkfp2 SDK to open or close attendance records for
 * employees. The constructor starts the SDK, opens the first device and creates a template
 * database. It reads the image size, registers or updates this reader as a server controller keyed
 * by its serial number, starts a background capture thread, and loads the server's templates into
 * the database. Each capture is run on the UI thread by DefWndProc, which identifies the finger
 * and hands the matched employee to TimeControl; that method looks up the iiko user and opens or
 * closes attendance according to the window's mode and AttendanceCache. The capture thread and the
 * UI share the device and database handles, FPBuffer, CapTmp and cbCapTmp, and the bIsTimeToDie
 * flag stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

using Biometric.Back.BioWpf;
using Biometric.Back.iikoApi;
using static Biometric.Back.NLogger;
using Biometric.Back.Settings;
using libzkfpcsharp;


using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.External.ExternalModels;
using IikoAttendance = Biometric.External.ExternalModels.IikoAttendance;
using Biometric.Back.Cache;
using Biometric.External;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Resto.Data;
using Resto.Framework.Data;
using User = Resto.Data.User;
using Employee = Biometric.ApiClient.Models.Employee;
using Employees = Biometric.External.ExternalModels.Employees;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Biometric.Back.TimeControl
{
    /// <summary>
    ///     Логика взаимодействия для OpenCloseWithFinger.xaml
    /// </summary>
    public partial class OpenCloseWithFinger : Window
    {
        /// <summary>
        /// Win32 P/Invoke that the capture loop uses to send MESSAGE_CAPTURED_OK to FormHandle
        /// after each successful capture.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Static, so every new window replaces the client that all instances share; it is built
        /// from the SettingsLoader server address, timeout and credentials.
        /// </summary>
        private static BiometricApiClient _apiClient;

        protected DataGridView _grid;

        public bool CloseWpf = false;

        public DataGridViewCellEventArgs Row;

        private bool bIdentify = true;

        /// <summary>
        /// mDevHandle comes from OpenDevice(0) and mDBHandle from DBInit; a zero value means the
        /// open failed. The database holds templates keyed by server fingerprint Id.
        /// </summary>
        private IntPtr mDevHandle = IntPtr.Zero;
        private IntPtr mDBHandle = IntPtr.Zero;
        private IntPtr FormHandle = IntPtr.Zero;

        /// <summary>
        /// The capture loop runs while this is false; Close_Btn and InitScaner set it to true to
        /// stop the loop, and it is reset to false after a new thread starts.
        /// </summary>
        private bool bIsTimeToDie = false;

        public bool IsRegister = false;

        /// <summary>
        /// Three 2048-byte template buffers, allocated again on every device initialisation.
        /// </summary>
        public byte[][] RegTmps = new byte[3][];
        public byte[] RegTmp = new byte[2048];
        /// <summary>
        /// CapTmp receives the template from AcquireFingerprint. cbCapTmp is set to 2048 before
        /// each call and afterwards holds the length actually written, which BlobToBase64 uses.
        /// </summary>
        public byte[] CapTmp = new byte[2048];
        private int cbCapTmp = 2048;
        private int cbRegTmp = 0;
        private int iFid = 1;

        /// <summary>
        /// Kept as a field, so it holds the last iiko user that TimeControl found.
        /// </summary>
        private User user;

        /// <summary>
        /// Window mode chosen by the constructor: true lets TimeControl open attendance, false lets
        /// it close attendance.
        /// </summary>
        private bool openAttendance;

        private int mfpWidth = 0;
        private int mfpHeight = 0;
        /// <summary>
        /// Sized width times height once those parameters are read, e.g. a 300 x 400 reader gives
        /// 120000 bytes; AcquireFingerprint writes the captured image here.
        /// </summary>
        public byte[] FPBuffer;

        private int mfpDpi = 0;

        /// <summary>
        /// Message id sent by the capture loop when AcquireFingerprint succeeds.
        /// </summary>
        private const int MESSAGE_CAPTURED_OK = 0x0400 + 6;

        public OpenCloseWithFinger(bool open)
        {
            Log.Info("OpenFingerTab");
            // The client is created before any SDK call, so LoadTemplatesFromServer can use it
            // even when the device setup below fails.
            _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout,
                SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
            openAttendance = open;
            InitializeComponent();
            this.FingerLabel.Content = Properties.Resources.FingerPressText;
            try
            {
                int ret = zkfperrdef.ZKFP_ERR_OK;
                // A failed Init or a zero device count only turns the label red; the code still
                // goes on to OpenDevice, and a zero handle there makes it return.
                if ((ret = zkfp2.Init()) == zkfperrdef.ZKFP_ERR_OK)
                {
                    int nCount = zkfp2.GetDeviceCount();
                    if (nCount > 0)
                    {
                        this.Device.Content = Properties.Resources.DeviceConnected;
                        this.Device.Foreground = Brushes.Green;
                    }
                    else
                    {
                        zkfp2.Terminate();
                        this.Device.Content = Properties.Resources.DeviceNo;
                        this.Device.Foreground = Brushes.Red;
                    }
                }
                else
                {
                    this.Device.Content = Properties.Resources.DeviceNo;
                    this.Device.Foreground = Brushes.Red;
                }

                // Returning here leaves the constructor, so no capture thread starts and
                // LoadTemplatesFromServer at the end is not reached.
                if (IntPtr.Zero == (mDevHandle = zkfp2.OpenDevice(0)))
                {
                    this.Device.Content = Properties.Resources.DeviceNo;
                    this.Device.Foreground = Brushes.Red;
                    return;
                }

                // If the database cannot be created, the device that was just opened is closed and
                // its handle cleared before returning.
                if (IntPtr.Zero == (mDBHandle = zkfp2.DBInit()))
                {
                    this.Device.Content = Properties.Resources.DeviceNo;
                    this.Device.Foreground = Brushes.Red;
                    zkfp2.CloseDevice(mDevHandle);
                    mDevHandle = IntPtr.Zero;
                    return;
                }

                cbRegTmp = 0;
                iFid = 1;

                for (int i = 0; i < 3; i++)
                {
                    RegTmps[i] = new byte[2048];
                }

                // Each GetParameters call fills the 4-byte buffer and ByteArray2Int turns it into
                // an int. size is passed by ref, so it is set to 4 again before each call.
                byte[] paramValue = new byte[4];
                int size = 4;
                zkfp2.GetParameters(mDevHandle, 1, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpWidth);

                size = 4;
                zkfp2.GetParameters(mDevHandle, 2, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpHeight);

                // Allocated only after width and height are known, because AcquireFingerprint
                // writes the image into this buffer.
                FPBuffer = new byte[mfpWidth * mfpHeight];

                size = 4;
                zkfp2.GetParameters(mDevHandle, 3, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpDpi);
                Log.Info(string.Format("reader parameter, image width: {0}, height:{1}, dpi:{2}",
                    mfpWidth, mfpHeight, mfpDpi));

                //for reader serial number
                paramValue = new byte[50];
                // size goes in as the buffer capacity of 50 and comes back as the number of bytes
                // written. Each of those bytes is cast straight to a char to build the serial
                // string.
                size = 50;
                zkfp2.GetParameters(mDevHandle, 1103, paramValue, ref size);
                Log.Info(string.Format("sn size: {0}",
                    size));
                String serialNumber = string.Empty;
                for (int i = 0; i < size; i++)
                {
                    serialNumber += ((char) paramValue[i]).ToString();
                }

                // Registration runs before patching. A controller created here already carries
                // this host's name, so the patch step then finds nothing to change.
                ConfigureControllerOnServer(_apiClient, serialNumber);

                PatchControllerConnectionProperties(_apiClient, serialNumber);

                // A background thread, so it does not keep the process alive after the window's
                // application exits.
                var workThr = new Thread(DoCapture) { IsBackground = true };
                workThr.Start();
                bIsTimeToDie = false;
                Log.Info("Open succ");
            }
            catch (Exception ex)
            {
                Log.Error($"[TimeControlUserControl:OpenCloseWithFinger] Error: {ex}");
            }

            // Outside the try block: this runs after normal setup or after a caught exception, and
            // any exception it throws leaves the constructor.
            LoadTemplatesFromServer();
        }

        /// <summary>
        /// Each server fingerprint's Base64 template is decoded and added under its server Id, so
        /// the fid that DBIdentify later returns can be passed straight to GetFingerprint(fid). A
        /// string that is not valid Base64 throws and stops the rest of the load.
        /// </summary>
        private void LoadTemplatesFromServer()
        {
            List<FingerprintModel> listFinger = _apiClient.GetFingerprint();
            foreach (var fingerprintModel in listFinger)
            {
                byte[] fingerInByte = Convert.FromBase64String(fingerprintModel.Fingerprint);
                zkfp2.DBAdd(mDBHandle, fingerprintModel.Id, fingerInByte);
            }
        }

        /// <summary>
        /// Looks for a ZkBiometric controller whose JSON ConnectionProperties carry this serial
        /// number and returns if one exists. Otherwise it takes the organization whose ExtId equals
        /// GuidOrg, the first zone and the first org unit of that organization. It then posts a new
        /// Attendance-mode controller holding the serial and this host's name.
        /// </summary>
        private void ConfigureControllerOnServer(BiometricApiClient apiClient, string serialNumber)
        {
            try
            {
                var fingerprintControllers = _apiClient
                    .GetControllers()
                    .Where(c => c.ControllerModel == ControllerModelEnum.ZkBiometric);

                // ConnectionProperties is turned into a string and parsed as JSON for every
                // candidate until one matches the serial.
                var fingerprintController = fingerprintControllers
                    .FirstOrDefault(c => JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(Convert.ToString(c.ConnectionProperties)).SerialNumber == serialNumber);

                if (fingerprintController != null) // found a controller that is suitable for ZK
                {
                    return;
                }

                Log.Info("[OpenCloseWithFinger:ConfigureControllerOnServer] Not found any controller with serial number " + serialNumber);

                // found none, than check the organization and create controller if it doesn't exist
                var organization = apiClient
                    .GetOrganization()
                    .FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.GuidOrg);

                var zone = apiClient.GetZone().FirstOrDefault();
                var orgUnit = apiClient.GetOrgUnit().FirstOrDefault(o => o.Org == organization.Id);

                var properties = new ZKControllerConnectionProperties
                {
                    SerialNumber = serialNumber,
                    ComputerName = Dns.GetHostName()
                };

                var connectionProperties = JsonConvert.SerializeObject(properties);

                Controller controller = new Controller
                {
                    Title = "ZK Fingerprint " + Dns.GetHostName(),
                    Zone = zone.Id,
                    OrgUnit = orgUnit.Id,
                    ControllerId = Guid.Empty,
                    ControllerModel = ControllerModelEnum.ZkBiometric,
                    WorkingMode = WorkingMode.Attendance,
                    ConnectionProperties = connectionProperties
                };

                var isCreated =
                    apiClient.TryPostControllers(controller);
                if (!isCreated)
                {
                    // This throw lands in the catch below, so a failed creation is only logged and
                    // the constructor carries on.
                    throw new Exception("Failed to create controller with serial number " + properties.SerialNumber);
                }

                Log.Info("[OpenCloseWithFinger:ConfigureControllerOnServer] Created controller with serial number " + properties.SerialNumber);
            }
            catch (Exception ex)
            {
                Log.Error($"[OpenCloseWithFinger:ConfigureControllerOnServer] Error: {ex}");
            }
        }

        /// <summary>
        /// Finds the ZkBiometric controller with this serial number and compares its stored
        /// ComputerName with the local host name. For example, a reader registered from host A and
        /// now opened on host B logs a warning, gets properties {serial, B} and is PUT back by its
        /// Id.
        /// </summary>
        private void PatchControllerConnectionProperties(BiometricApiClient apiClient, string serialNumber)
        {
            try
            {
                var controllers = _apiClient
                    .GetControllers()
                    .Where(c => c.ControllerModel == ControllerModelEnum.ZkBiometric);

                var zkController = controllers
                    .FirstOrDefault(c => JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(Convert.ToString(c.ConnectionProperties)).SerialNumber == serialNumber);

                if (zkController == null) // found no controller that is suitable for ZK
                {
                    return;
                }

                // The matched controller's JSON is parsed again to read the computer name it was
                // last bound to.
                var workstationComputerName = JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(Convert.ToString(zkController.ConnectionProperties)).ComputerName;
                if (workstationComputerName == Dns.GetHostName())
                {
                    return;
                }

                Log.Warn("[OpenCloseWithFinger:PatchControllerConnectionProperties] Controller (" + serialNumber + ") was previously connected to another computer (" + workstationComputerName + ")"); // continue execution
                Log.Info("[OpenCloseWithFinger:PatchControllerConnectionProperties] Updating the connection data...");

                var connectionProperties = new ZKControllerConnectionProperties
                {
                    SerialNumber = serialNumber,
                    ComputerName = Dns.GetHostName()
                };

                zkController.ConnectionProperties = JsonConvert.SerializeObject(connectionProperties);

                var isUpdated = apiClient.TryPutControllers(zkController.Id, zkController);
                if (!isUpdated)
                {
                    // Caught just below and logged, like every other failure in this method.
                    throw new Exception("Failed to update controller (" + serialNumber + ") connection properties");
                }

                Log.Info("[OpenCloseWithFinger:PatchControllerConnectionProperties] Controller (" + serialNumber + ") connection properties was updated");
            }
            catch (Exception ex)
            {
                Log.Error($"[OpenCloseWithFinger:PatchControllerConnectionProperties] Error: {ex}");
            }
        }

        private void Close_Btn(object sender, RoutedEventArgs e)
        {
            try
            {
                // The capture loop checks this flag. The one-second sleep below is longer than the
                // loop's 200 ms pause, which lets the loop see the flag before the device is
                // closed and the SDK released.
                bIsTimeToDie = true;
                cbRegTmp = 0;
                Thread.Sleep(1000);
                zkfp2.CloseDevice(mDevHandle);
                zkfp2.Terminate();
            }
            catch (Exception ex)
            {
                Log.Error($"[TimeControlUserControl:Close_Btn] Error: {ex}");
            }

            // Runs even if releasing the device threw, because the catch above only logs.
            Close();
        }

        /// <summary>
        /// Each pass resets cbCapTmp and calls AcquireFingerprint, which fills FPBuffer with the
        /// image and CapTmp with the template. Dispatcher.Invoke is synchronous, so the loop waits
        /// for DefWndProc, including its server calls, before the 200 ms pause and the next
        /// attempt. An exception ends the loop and the thread and is only logged.
        /// </summary>
        private void DoCapture()
        {
            try
            {
                while (!bIsTimeToDie)
                {
                    // cbCapTmp is both the capacity passed in and the length returned, so it must
                    // be reset before every call.
                    cbCapTmp = 2048;
                    int ret = zkfp2.AcquireFingerprint(mDevHandle, FPBuffer, CapTmp, ref cbCapTmp);
                    if (ret == zkfp.ZKFP_ERR_OK)
                    {
                        SendMessage(FormHandle, MESSAGE_CAPTURED_OK, IntPtr.Zero, IntPtr.Zero);
                        this.Dispatcher.Invoke(new Action(() => { this.DefWndProc(); }));
                    }

                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"[TimeControlUserControl:DoCapture] Error: {ex}");
            }
        }

        /// <summary>
        /// Restarts the reader on the UI thread. It stops the loop the same way Close_Btn does,
        /// closes the device and terminates the SDK, then repeats the constructor's setup. Unlike
        /// the constructor, it does not read the serial number or touch server controllers.
        /// </summary>
        private void InitScaner(object sender, RoutedEventArgs e)
        {
            try
            {
                bIsTimeToDie = true;
                cbRegTmp = 0;
                Thread.Sleep(1000);
                zkfp2.CloseDevice(mDevHandle);
                zkfp2.Terminate();

                int ret = zkfperrdef.ZKFP_ERR_OK;
                if ((ret = zkfp2.Init()) == zkfperrdef.ZKFP_ERR_OK)
                {
                    int nCount = zkfp2.GetDeviceCount();
                    if (nCount > 0)
                    {
                        this.Device.Content = Properties.Resources.DeviceConnected;
                        this.Device.Foreground = Brushes.Green;
                    }
                    else
                    {
                        zkfp2.Terminate();
                        this.Device.Content = Properties.Resources.DeviceNo;
                        this.Device.Foreground = Brushes.Red;
                    }
                }
                else
                {
                    this.Device.Content = Properties.Resources.DeviceNo;
                    this.Device.Foreground = Brushes.Red;
                }

                if (IntPtr.Zero == (mDevHandle = zkfp2.OpenDevice(0)))
                {
                    this.Device.Content = Properties.Resources.DeviceNo;
                    this.Device.Foreground = Brushes.Red;
                    return;
                }

                if (IntPtr.Zero == (mDBHandle = zkfp2.DBInit()))
                {
                    this.Device.Content = Properties.Resources.DeviceNo;
                    this.Device.Foreground = Brushes.Red;
                    zkfp2.CloseDevice(mDevHandle);
                    mDevHandle = IntPtr.Zero;
                    return;
                }

                cbRegTmp = 0;
                iFid = 1;

                // mDBHandle now points to a newly created database, so the server templates are
                // loaded into it again here.
                LoadTemplatesFromServer();

                for (int i = 0; i < 3; i++)
                {
                    RegTmps[i] = new byte[2048];
                }

                byte[] paramValue = new byte[4];
                int size = 4;
                zkfp2.GetParameters(mDevHandle, 1, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpWidth);

                size = 4;
                zkfp2.GetParameters(mDevHandle, 2, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpHeight);

                FPBuffer = new byte[mfpWidth * mfpHeight];

                size = 4;
                zkfp2.GetParameters(mDevHandle, 3, paramValue, ref size);
                zkfp2.ByteArray2Int(paramValue, ref mfpDpi);
                Log.Info(string.Format("reader parameter, image width: {0}, height:{1}, dpi:{2}",
                    mfpWidth, mfpHeight, mfpDpi));
                var workThr = new Thread(DoCapture) { IsBackground = true };
                workThr.Start();
                bIsTimeToDie = false;
                Log.Info("Open succ");
            }
            catch (Exception ex)
            {
                Log.Error($"[TimeControlUserControl:InitScaner] Error: {ex}");
            }
        }

        /// <summary>
        /// Turns FPBuffer into a bitmap with BitmapFormat.GetBitmap, saves it again as BMP and
        /// shows it through a BitmapImage. It then matches CapTmp against the template database. On
        /// a match, the returned fid is the server fingerprint Id, whose Owner gives the employee
        /// passed to TimeControl.
        /// </summary>
        protected void DefWndProc()
        {
            try
            {
                var ms = new MemoryStream();
                BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref ms);
                Bitmap bmp = new Bitmap(ms);
                using (var stream = new MemoryStream())
                {
                    bmp.Save(stream, ImageFormat.Bmp);
                    stream.Position = 0;
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    // OnLoad makes the image read the whole stream during EndInit, so the stream
                    // can be disposed when the using block ends.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    image.Source = bitmapImage;
                }

                // The Base64 text is only used to log the template length.
                string blobToBase64 = zkfp2.BlobToBase64(CapTmp, cbCapTmp);
                Log.Info("capture template data length:" + blobToBase64.Length);

                int ret = zkfp.ZKFP_ERR_OK;
                int fid = 0, score = 0;
                ret = zkfp2.DBIdentify(mDBHandle, CapTmp, ref fid, ref score);
                if (zkfp.ZKFP_ERR_OK == ret)
                {
                    Log.Info($"Identify succ id = {fid}");

                    FingerprintModel currentFinger = _apiClient.GetFingerprint(fid);
                    var emplo = _apiClient.GetEmployee(currentFinger.Owner);
                    TimeControl(emplo);
                }
                else
                {
                    // No match clears the attendance label and shows the no-employee text.
                    UserName.Content = Properties.Resources.NoEmployee;
                    OpenClose.Content = null;
                }
            }
            catch (Exception ex)
            {
                UserName.Content = "Error";
                Log.Error($"[TimeControlUserControl:DefWndProc] Error: {ex}");
            }
        }


        /// <summary>
        /// Takes iiko users that are not deleted, are employees, are not plugin users and have a
        /// non-empty code, and finds the one whose AuthCard slip equals the employee's card. The
        /// next step depends on AttendanceCache. With no cached entry, open mode opens a new
        /// attendance and caches it, while close mode only reports it as already closed. With a
        /// cached entry, the stored attendance is ended now, capped by the role limit, then closed
        /// or finalised.
        /// </summary>
        public void TimeControl(Employee emplo)
        {
            try
            {
                List<User> usersList = EntityManager.INSTANCE.GetAll<User>()
                    .Where(u => !u.Deleted && u.Employee && !u.PluginUser && u.Code != string.Empty).ToList();

                foreach (var employee in usersList)
                {
                    // The slip is turned into a string and compared with the card string from the
                    // biometric server; FirstOrDefault takes the first match.
                    user = usersList.FirstOrDefault(le => le.AuthCard.Slip.ToString() == emplo.Card);
                }

                if (user == null)
                {
                    Log.Error("Couldn`t find such user in iiko");
                    UserName.Content = Properties.Resources.NoEmployee;
                    return;
                }

                Log.Info($"Authorized user is {user.Name}");
                UserName.Content = user.Name;
                OpenClose.Content = Properties.Resources.OpenAttendanceText;
                var client = new IikoBiometricApiClient();
                Tuple<IikoAttendance, bool> attend;
                if (!AttendanceCache.Instance.Cache.TryGetById(user.Id, out attend))
                {
                    // A new record starts and ends at the current time; the department is set just
                    // below.
                    var attendance = new IikoAttendance
                    {
                        DateFrom = DateTime.Now,
                        EmployeeId = user.Id.ToString(),
                        Comment = "Opened with Biometric",
                    };
                    attendance.DateTo = attendance.DateFrom;
                    // Falls back to the GuidOrg setting when IdOrDefault gives Guid.Empty.
                    if (Guid.Empty == user.PreferredDepartment.IdOrDefault())
                    {
                        Log.Warn("PreferredDepartment is not specified, the default value will be applied");
                        attendance.DepartmentId = SettingsLoader.Instance.GuidOrg;
                    }
                    else
                    {
                        attendance.DepartmentId = user.PreferredDepartment.Id.ToString();
                    }

                    if (openAttendance)
                    {
                        IikoAttendance result;
                        bool res = client.OpenAttendance(attendance, out result, auth: true);

                        Log.Info($"Attendance was created (opened: {res})");
                        if (res)
                        {
                            // The cached tuple keeps the server's result and res, which is true
                            // here; the close path later reads that flag as Item2.
                            AttendanceCache.Instance.Cache.AddOrUpdate(user.Id, new Tuple<IikoAttendance, bool>(result, res));
                            OpenClose.Content = Properties.Resources.OpenedAttendanceText;
                        }
                        else
                        {
                            OpenClose.Content = Properties.Resources.FailOpenedAttendanceText;
                        }
                    }
                    else
                    {
                        OpenClose.Content = Properties.Resources.AttendanceAlreadyClose;
                    }
                }
                else
                {
                    OpenClose.Content = Properties.Resources.AttendanceAlreadyOpen;
                    var attendance = attend.Item1;
                    attendance.DateTo = DateTime.Now;
                    attendance.Comment = "Closeed with Biometric";
                    // The main role is the first role whose NameLocal is not "ACS"; it is matched
                    // to a server role by ExtId.
                    var mainRole = user.Roles.FirstOrDefault(r => r.NameLocal != "ACS");
                    var role = mainRole == null ? null : _apiClient.GetRoles().FirstOrDefault(rm => rm.ExtId == mainRole.Id);
                    // The end time is capped only if the role exists, is not deleted, has the
                    // limit enabled and has a non-zero maximum. E.g. an attendance opened at 08:00
                    // and closed at 20:30 lasts 12.5 h; with a maximum of 8, DateTo becomes 16:00.
                    if (role != null)
                        if (!role.IsDeleted)
                            if (role.LimitAttendanceDuration)
                                if (role.MaxAttendanceDuration != 0 &&
                                    attendance.DateTo - attendance.DateFrom > TimeSpan.FromHours(role.MaxAttendanceDuration))
                                    attendance.DateTo = attendance.DateFrom + TimeSpan.FromHours(role.MaxAttendanceDuration);

                    // Item2 true marks an entry that was opened through OpenAttendance. Closing
                    // happens only in close mode; in open mode only the label changes.
                    if (attend.Item2)
                    {
                        if (!openAttendance)
                        {
                            OpenClose.Content = Properties.Resources.CloseAttendanceText;
                            bool res = client.CloseAttendance(attendance, checkCache: true);
                            Log.Info($"Attendance was changed (closed: {res})");
                            if (res)
                            {
                                OpenClose.Content = Properties.Resources.AttendanceClosed;
                            }
                            else
                            {
                                OpenClose.Content = Properties.Resources.FailClosedAttendanceText;
                            }

                            // The cache entry is removed whether or not the close succeeded. A
                            // failure is put in AttendanceToSendCache so the record can be sent
                            // later.
                            AttendanceCache.Instance.Cache.Delete(user.Id);
                            if (!res)
                            {
                                AttendanceToSendCache.Instance.Cache.Add(attend);
                            }
                        }
                    }
                    else
                    {
                        // An entry whose Item2 is false is finalised in either mode, and it is
                        // removed from the cache and queued on failure, just like the close path.
                        bool res = client.CreateAttendanceFinal(attendance, checkCache: true);
                        Log.Info($"Attendance was created (closed: {res})");
                        AttendanceCache.Instance.Cache.Delete(user.Id);
                        if (!res)
                        {
                            AttendanceToSendCache.Instance.Cache.Add(attend);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OpenClose.Content = Properties.Resources.ErrorSend;
                Log.Error($"[TimeControlUserControl:TimeControl] Error: {ex}");
            }
        }
    }
}
