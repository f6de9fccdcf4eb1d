/*
 * Runs a topmost WPF window that enrolls an employee's fingerprints through the zkfp2 scanner SDK
 * and posts them to the biometric server. The constructor and the reconnect handler InitScaner set
 * up the SDK, open device 0 and its template database, read the image size and start a background
 * thread in DoCapture. That thread polls the scanner every 200 ms. Once the user picks a finger in
 * ChengeVisible, each good capture is passed to the UI thread in DefWndProc, which shows the image
 * and counts three presses. After the third press, DataBaseSend replaces stale employee records,
 * posts the template and turns that finger green. SaveEmployeeInfo must supply the employee, card
 * and GUID before then, and Close stops the loop before it releases the device.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using libzkfpcsharp;
using System.Windows.Threading;
using Biometric.Back.Employees;
using Biometric.Back.Settings;
using Biometric.Back.Helpers;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Properties;
using Brushes = System.Windows.Media.Brushes;

namespace Biometric.Back.BioWpf
{
    /// <summary>
    /// Логика взаимодействия для BioControlWpf.xaml
    /// </summary>
    public partial class BioControlWpf : Window
    {
        /// <summary>
        /// Static, so every window of this class shares it; CheckOldCard assigns it and
        /// DataBaseSend reuses that instance right after, so it stays null until the first send.
        /// </summary>
        private static BiometricApiClient _apiClient = null;

        private Employees.NewEmployee _employee;
        protected System.Windows.Forms.DataGridView _grid;

        /// <summary>
        /// Kept as object; every use turns it into text with ToString, so a null card makes
        /// DataBaseSend fail inside its try block.
        /// </summary>
        private object _cardNumber;

        private Guid _guidEmployee;

        public System.Windows.Forms.DataGridViewCellEventArgs row;

        /// <summary>
        /// Index 0..9 of the selected finger, matching the images list and the GreenButton cases;
        /// -1 means no finger is selected, and DoCapture then ignores captures.
        /// </summary>
        private int _buttonNumber = -1;

        /// <summary>
        /// Set only by the Close handler and read through CloseWpfForm.
        /// </summary>
        public bool CloseWpf = false;

        /// <summary>
        /// Chooses DBIdentify rather than DBMatch in the non-enrolling branch of DefWndProc.
        /// </summary>
        private bool bIdentify = true;


        private IntPtr mDevHandle = IntPtr.Zero;
        private IntPtr mDBHandle = IntPtr.Zero;
        private IntPtr FormHandle = IntPtr.Zero;
        /// <summary>
        /// Stop flag for the DoCapture loop, which reads it from the background thread; handlers
        /// set it and then sleep, so the loop sees it before the device closes.
        /// </summary>
        bool bIsTimeToDie = false;

        /// <summary>
        /// True while a three-press enrollment runs; RegisterCount counts the presses taken so far
        /// in it.
        /// </summary>
        bool IsRegister = false;
        int RegisterCount = 0;
        /// <summary>
        /// One 2048-byte buffer per press, allocated once the database opens; RegisterCount indexes
        /// it and resets on reaching 3, so the index stays within 0..2.
        /// </summary>
        private byte[][] RegTmps = new byte[3][];
        byte[] RegTmp = new byte[2048];
        /// <summary>
        /// Template of the latest capture; cbCapTmp holds its real length, written back by
        /// AcquireFingerprint.
        /// </summary>
        byte[] CapTmp = new byte[2048];
        int cbCapTmp = 2048;
        /// <summary>
        /// Length of a stored template; the non-enrolling branch of DefWndProc returns early while
        /// it is zero or less.
        /// </summary>
        int cbRegTmp = 0;
        int iFid = 1;

        /// <summary>
        /// Filled from scanner parameters 1, 2 and 3, which are logged as width, height and dpi;
        /// width and height size FPBuffer.
        /// </summary>
        int mfpWidth = 0;
        int mfpHeight = 0;
        int mfpDpi = 0;

        private List<System.Windows.Controls.Image> images;


        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Raw image of the last capture, width × height bytes, one per pixel, which DefWndProc
        /// turns into a bitmap.
        /// </summary>
        private byte[] FPBuffer;
        private const int REGISTER_FINGER_COUNT = 3;

        /// <summary>
        /// WM_USER (0x0400) plus 6, a private window message that DoCapture sends after each good
        /// capture.
        /// </summary>
        const int MESSAGE_CAPTURED_OK = 0x0400 + 6;

        private string Connected;

        internal BioControlWpf(string connected)
        {
            InitializeComponent();
            this.Topmost = true;
            // Order matters: position i holds the picture for the button whose TabIndex is i + 1,
            // and ChengeVisible relies on this.
            images = new List<System.Windows.Controls.Image>()
            {
                 Finger1, Finger2, Finger3, Finger4, Finger5, Finger6, Finger7, Finger8, Finger9, Finger10
            };
            for (int i = 0; i < images.Count; i++)
            {
                images[i].Visibility = Visibility.Hidden;
            }
            Connected = connected;
            Finger1Green.Visibility = Visibility.Hidden;
            Finger2Green.Visibility = Visibility.Hidden;
            Finger3Green.Visibility = Visibility.Hidden;
            Finger4Green.Visibility = Visibility.Hidden;
            Finger5Green.Visibility = Visibility.Hidden;
            Finger6Green.Visibility = Visibility.Hidden;
            Finger7Green.Visibility = Visibility.Hidden;
            Finger8Green.Visibility = Visibility.Hidden;
            Finger9Green.Visibility = Visibility.Hidden;
            Finger10Green.Visibility = Visibility.Hidden;
            /// работа со сканером
            try
            {
                // The Device label reflects the SDK init and the device count, but the code below
                // tries to open device 0 whatever the result here.
                int ret = zkfperrdef.ZKFP_ERR_OK;
                if ((ret = zkfp2.Init()) == zkfperrdef.ZKFP_ERR_OK)
                {
                    int nCount = zkfp2.GetDeviceCount();
                    if (nCount > 0)
                    {
                        Device.Content = Connected;
                        Device.Foreground = Brushes.Green;

                    }
                    else
                    {
                        zkfp2.Terminate();
                        Device.Content = Properties.Resources.DeviceNo;
                        Device.Foreground = Brushes.Red;
                    }
                }
                else
                {
                    Device.Content = Properties.Resources.DeviceNo;
                    Device.Foreground = Brushes.Red;
                }

                IntPtr tmp = IntPtr.Zero;

                /// определение сканера 
                if (tmp == (mDevHandle = zkfp2.OpenDevice(0)))
                {
                    Device.Content = Properties.Resources.DeviceNo;
                    Device.Foreground = Brushes.Red;
                    return;
                }
                tmp = IntPtr.Zero;
                // DBIdentify and DBMatch need this database handle; if it can't be created, the
                // open device is closed and its handle reset to zero.
                if (tmp == (mDBHandle = zkfp2.DBInit()))
                {
                    Device.Content = Properties.Resources.DeviceNo;
                    Device.Foreground = Brushes.Red;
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
                // Each parameter comes back as 4 bytes. Size is reset to 4 before every call
                // because GetParameters takes it by ref. For example, a 300 × 400 image gives a
                // 120000-byte FPBuffer.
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
                NLogger.Log.Info(string.Format("reader parameter, image width: {0}, height:{1}, dpi:{2}", mfpWidth, mfpHeight, mfpDpi));
                // A background thread does not keep the process alive after the window closes.
                Thread captureThread = new Thread(new ThreadStart(DoCapture));
                captureThread.IsBackground = true;
                captureThread.Start();
                bIsTimeToDie = false;
                NLogger.Log.Info("Open succ");
            }
            catch (Exception e)
            {
                NLogger.Log.Info(e);
            }
        }

        /// <summary>
        /// событие-переподключение при нажатии на кнопку "Подключить" в приложении
        /// </summary>
        private void InitScaner(object sender, RoutedEventArgs e)
        {
            /// подключение + отключение устройства
            try
            {
                // Setting the flag and waiting one second, the length of five DoCapture sleeps,
                // lets the old capture thread leave its loop before its device handle is closed
                // and the SDK terminated.
                bIsTimeToDie = true;
                cbRegTmp = 0;
                Thread.Sleep(1000);
                zkfp2.CloseDevice(mDevHandle);
                zkfp2.Terminate();
                int ret = zkfperrdef.ZKFP_ERR_OK;
                // From here the steps repeat the constructor: init, open device 0, create the
                // database, read the image size and start a new capture thread.
                if ((ret = zkfp2.Init()) == zkfperrdef.ZKFP_ERR_OK)
                {
                    int nCount = zkfp2.GetDeviceCount();
                    if (nCount > 0)
                    {
                        Device.Content = Connected;
                        Device.Foreground = Brushes.Green;
                    }
                    else
                    {
                        zkfp2.Terminate();
                        Device.Content = Properties.Resources.DeviceNo;
                        Device.Foreground = Brushes.Red;
                    }
                }
                else
                {
                    Device.Content = Properties.Resources.DeviceNo;
                    Device.Foreground = Brushes.Red;
                }

                IntPtr tmp = IntPtr.Zero;
                if (tmp == (mDevHandle = zkfp2.OpenDevice(0)))
                {
                    Device.Content = Properties.Resources.DeviceNo;
                    Device.Foreground = Brushes.Red;
                    return;
                }
                tmp = IntPtr.Zero;
                if (tmp == (mDBHandle = zkfp2.DBInit()))
                {
                    Device.Content = Properties.Resources.DeviceNo;
                    Device.Foreground = Brushes.Red;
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
                NLogger.Log.Info(string.Format("reader parameter, image width: {0}, height:{1}, dpi:{2}", mfpWidth, mfpHeight, mfpDpi));
                Thread captureThread = new Thread(new ThreadStart(DoCapture));
                captureThread.IsBackground = true;
                captureThread.Start();
                bIsTimeToDie = false;
                NLogger.Log.Info("Open succ");
            }
            catch (Exception ee)
            {
                NLogger.Log.Info(ee);
            }
        }
        /// <summary>
        /// обработка захвата отпечатка
        /// </summary>
        private void DoCapture()
        {
            try
            {
                while (!bIsTimeToDie)
                {
                    // Reset on every pass because AcquireFingerprint takes the length by ref and
                    // overwrites it with the template length.
                    cbCapTmp = 2048;
                    // Fills FPBuffer with the image and CapTmp with the template; any other result
                    // just leads to the next poll.
                    int ret = zkfp2.AcquireFingerprint(mDevHandle, FPBuffer, CapTmp, ref cbCapTmp);
                    if (ret == zkfp.ZKFP_ERR_OK)
                    {
                        SendMessage(FormHandle, MESSAGE_CAPTURED_OK, IntPtr.Zero, IntPtr.Zero);
                        // Captures are processed only while a finger is selected; GreenButton sets
                        // _buttonNumber back to -1 after a successful send.
                        if (_buttonNumber != -1)
                        {
                            // DefWndProc touches controls, so Invoke runs it on the UI thread.
                            // Invoke also blocks this thread until it returns, including during
                            // DataBaseSend's server calls, so the next capture can't overwrite
                            // FPBuffer and CapTmp while they are read.
                            this.Dispatcher.Invoke(() =>
                            {
                                DefWndProc();
                            });
                        }
                    }
                    Thread.Sleep(200);
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop; a new capture thread starts only through
                // InitScaner.
                NLogger.Log.Error(e);
            }
        }

        /// <summary>
        /// выход из окна + приостановление распознавания
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            /// отключение сканера при закрытии окна
            try
            {
                // The same stop order as in InitScaner is used: stop the loop, wait, close the
                // device, then release the SDK.
                bIsTimeToDie = true;
                cbRegTmp = 0;
                // Resetting the count drops any half-finished three-press enrollment.
                RegisterCount = 0;
                Thread.Sleep(1000);
                zkfp2.CloseDevice(mDevHandle);
                zkfp2.Terminate();
            }
            catch(Exception ex)
            {
                 NLogger.Log.Error(ex);
            }

            // Set before closing so a caller polling CloseWpfForm sees it; the parameterless Close
            // is Window.Close, not this handler.
            CloseWpf = true;
            Close();
        }
        /// <summary>
        /// признак закрытия окна
        /// </summary>
        public Boolean CloseWpfForm()
        {
            return CloseWpf;
        }

        /// <summary>
        /// выбор пальца для регистрации
        /// </summary>
        private void ChengeVisible(object sender, RoutedEventArgs e)
        {
            // The clicked button's TabIndex picks the finger: TabIndex 3 shows images[2] and sets
            // _buttonNumber to 2. Every picture is hidden first so only one stays visible; a
            // TabIndex outside 1..10 hides them all and leaves _buttonNumber as it was.
            Button button = (Button)e.OriginalSource;
            for (var i = 0; i < images.Count; i++)
            {
                images[i].Visibility = Visibility.Hidden;

                if (button.TabIndex == i + 1)
                {
                    images[i].Visibility = Visibility.Visible;
                    _buttonNumber = i;
                }
            }
        }
        /// <summary>
        /// регистрация отпечатка
        /// </summary>
        private void Enroll()
        {
            // Starts a session only when none is running, so the count isn't reset between the
            // three presses; DefWndProc calls this on every capture.
            if (!IsRegister)
            {
                IsRegister = true;
                RegisterCount = 0;
                cbRegTmp = 0;
                Info.Text = Properties.Resources.Press3;
            }
        }

        /// <summary>
        /// передача информации о сотруднике
        /// </summary>
        public void SaveEmployeeInfo(NewEmployee employee, object card, Guid guidEmployee)
        {
            // DataBaseSend reads these on the third press, so they must be set before then.
            _employee = employee;
            _cardNumber = card;
            _guidEmployee = guidEmployee;
        }



        #region

        /// <summary>
        /// проверка на закрепление старой карты
        /// </summary>
        private void CheckOldCard()
        {
            // Builds a new client from the current settings on each call and keeps it in the
            // static field, which DataBaseSend uses right after this returns.
            _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress,
                                                SettingsLoader.Instance.Timeout,
                                                SettingsLoader.Instance.Login,
                                                SettingsLoader.Instance.Pas);
            var employeeList = _apiClient.GetEmployee(false);
            foreach (var li in employeeList)
            {
                // Deletes every record with the same external GUID but a different card number;
                // records with the current card are kept.
                if (li.ExtId == _guidEmployee && li.Card != _cardNumber.ToString())
                {
                    _apiClient.TryDeleteEmployee(li.Id);
                }
            }
        }
        /// <summary>
        /// передача данных на сервер
        /// </summary>
        private void DataBaseSend(string finger, int fingerNumber)
        {


            try
            {
                bool fingerStatus = false;
                // Nothing is sent without a template or a selected finger, and in that case no
                // error text is shown either.
                if (finger != null && fingerNumber != -1)
                {
                    /// вызов для проверки
                    CheckOldCard();
                    /// метод отдаьлный по созданию новых сотрудников
                    /// тот же отдел
                    Helper.SendEmployee(_cardNumber.ToString(), _employee.Department, _guidEmployee);
                    // Fetched again after SendEmployee so that the newly created record is
                    // included; every record whose ExtId matches gets the fingerprint.
                    var employeeList = _apiClient.GetEmployee(false);
                    foreach (var li in employeeList)
                    {
                        if (li.ExtId == _guidEmployee)
                        {
                            int id = li.Id;
                            FingerprintModel _finger = new FingerprintModel
                            {
                                Number = fingerNumber,
                                Fingerprint = finger,
                                Owner = id
                            };
                            // A failed post moves on to the next matching record. If none
                            // succeeds, the error text below is shown and _buttonNumber stays set,
                            // so the next capture starts a new three-press enrollment for the same
                            // finger.
                            if (!_apiClient.TryPostFingerprint(_finger))
                                continue;
                            NLogger.Log.Info(string.Format(" Отправка отпечатка сотрудника на сервер {0}", _finger.Owner));
                            fingerStatus = true;
                            // This marks the finger green only after a post succeeded. It also
                            // clears the selection.
                            GreenButton(fingerNumber);
                        }
                    }

                    if (!fingerStatus)
                    {
                        Info.Text = Properties.Resources.ErrorRegister;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the API calls or from a missing card or employee are logged and
                // shown here, so they don't reach DefWndProc.
                NLogger.Log.Error(string.Format("{0}", e));
                Info.Text = Properties.Resources.ErrorRegister;
            }
        }
        #endregion   
        /// <summary>
        /// функция зеленая кнопка
        /// </summary>
        public void GreenButton(int fingerNumber)
        {
            // Maps index 0..9 to Finger1..Finger10. Each case shows the green picture and hides
            // the plain picture and the button, so that finger can't be chosen again. Any other
            // value changes nothing.
            switch (fingerNumber)
            {
                case 0:
                    Finger1Green.Visibility = Visibility.Visible;
                    Finger1.Visibility = Visibility.Hidden;
                    Button1.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 1:
                    Finger2Green.Visibility = Visibility.Visible;
                    Finger2.Visibility = Visibility.Hidden;
                    Button2.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 2:
                    Finger3.Visibility = Visibility.Hidden;
                    Finger3Green.Visibility = Visibility.Visible;
                    Button3.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 3:
                    Finger4.Visibility = Visibility.Hidden;
                    Finger4Green.Visibility = Visibility.Visible;
                    Button4.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 4:
                    Finger5.Visibility = Visibility.Hidden;
                    Finger5Green.Visibility = Visibility.Visible;
                    Button5.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 5:
                    Finger6.Visibility = Visibility.Hidden;
                    Finger6Green.Visibility = Visibility.Visible;
                    Button6.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 6:
                    Finger7.Visibility = Visibility.Hidden;
                    Finger7Green.Visibility = Visibility.Visible;
                    Button7.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 7:
                    Finger8.Visibility = Visibility.Hidden;
                    Finger8Green.Visibility = Visibility.Visible;
                    Button8.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 8:
                    Finger9.Visibility = Visibility.Hidden;
                    Finger9Green.Visibility = Visibility.Visible;
                    Button9.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
                case 9:
                    Finger10.Visibility = Visibility.Hidden;
                    Finger10Green.Visibility = Visibility.Visible;
                    Button10.Visibility = Visibility.Hidden;
                    _buttonNumber = -1;
                    break;
            }
        }
        /// <summary>
        /// преобразование изображения
        /// </summary>
        private BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // The bitmap is written as BMP into memory and rewound, so BitmapImage reads it
                // from the start.
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                // when the using block ends.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
                return bitmapimage;
            }
        }
        
        /// <summary>
        /// определение методом DBIdentify - определяют совпадения и не определяют 
        /// </summary>
        protected void DefWndProc()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // Builds the preview from the raw buffer with the width and height read when the
                // device was opened.
                BitmapFormat.GetBitmap(FPBuffer, mfpWidth, mfpHeight, ref ms);
                Bitmap bmp = new Bitmap(ms);
                FingerPrintImage.Source = BitmapToImageSource(bmp);
                string strBase64 = zkfp2.BlobToBase64(CapTmp, cbCapTmp);
                NLogger.Log.Info("capture template data received");
                // Starts a new session on the first press after a finished one; the session flag
                // is set when the check below runs.
                Enroll();
                if (IsRegister)
                {
                    int ret = zkfp.ZKFP_ERR_OK;
                    int fid = 0, score = 0;
                    ret = zkfp2.DBIdentify(mDBHandle, CapTmp, ref fid, ref score);
                    // Keeps this press's template in its own buffer: slots 0, 1 and 2 for the
                    // first, second and third press. cbCapTmp never exceeds 2048 because DoCapture
                    // resets it to that before each capture.
                    Array.Copy(CapTmp, RegTmps[RegisterCount], cbCapTmp);
                    // Base64 text of this press; only the third press's text is sent to the
                    // server.
                    string param = zkfp2.BlobToBase64(CapTmp, cbCapTmp);
                    var blob = zkfp2.Base64ToBlob(param);
                    RegisterCount++;
                    // Example: the third press makes RegisterCount 3, which resets it to 0 and
                    // shows the buttons again. The first press makes it 1, and the message asks
                    // for 3 − 1 = 2 more.
                    if (RegisterCount >= REGISTER_FINGER_COUNT)
                    {
                        RegisterCount = 0;
                        iFid++;
                       
                        Info.Text = Properties.Resources.EnrollSuc;
                        NLogger.Log.Info("enroll success");
                        Button1.Visibility = Visibility.Visible;
                        Button2.Visibility = Visibility.Visible;
                        Button3.Visibility = Visibility.Visible;
                        Button4.Visibility = Visibility.Visible;
                        Button5.Visibility = Visibility.Visible;
                        Button6.Visibility = Visibility.Visible;
                        Button7.Visibility = Visibility.Visible;
                        Button8.Visibility = Visibility.Visible;
                        Button9.Visibility = Visibility.Visible;
                        Button10.Visibility = Visibility.Visible;
                        // Sent while IsRegister is still true; clearing it afterwards makes the
                        // next capture begin a new session through Enroll.
                        DataBaseSend(param, _buttonNumber);
                        IsRegister = false;
                    }

                    else
                    {
                       Info.Text = string.Format("{0} {1} {2}", Properties.Resources.Press1, 3 - RegisterCount, Properties.Resources.Press2);
                        NLogger.Log.Info(string.Format("You need to press the {0} times fingerprint", 3 - RegisterCount));
                        // The buttons stay hidden during the presses, so the selected finger can't
                        // change before the template is sent.
                        Button1.Visibility = Visibility.Hidden;
                        Button2.Visibility = Visibility.Hidden;
                        Button3.Visibility = Visibility.Hidden;
                        Button4.Visibility = Visibility.Hidden;
                        Button5.Visibility = Visibility.Hidden;
                        Button6.Visibility = Visibility.Hidden;
                        Button7.Visibility = Visibility.Hidden;
                        Button8.Visibility = Visibility.Hidden;
                        Button9.Visibility = Visibility.Hidden;
                        Button10.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // cbRegTmp is set to zero when the device opens and when the window closes.
                    if (cbRegTmp <= 0)
                    {
                        NLogger.Log.Info("Please register your finger first!");
                        return;
                    }
                    if (bIdentify)
                    {
                        int ret = zkfp.ZKFP_ERR_OK;
                        int fid = 0, score = 0;
                        ret = zkfp2.DBIdentify(mDBHandle, CapTmp, ref fid, ref score);
                        // Shows the Enrolled text when DBIdentify reports a match in the template
                        // database.
                        if (zkfp.ZKFP_ERR_OK == ret)
                        {
                            Info.Text =  Properties.Resources.Enrolled;
                        }
                    }
                    else
                    {
                        int ret = zkfp2.DBMatch(mDBHandle, CapTmp, RegTmp);
                        if (0 < ret)
                        {
                             Info.Text =  Properties.Resources.Enrolled;
                        }
                        else
                        {
                             Info.Text =  Properties.Resources.Enrolled;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the SDK, the image building or the UI updates are logged, and the
                // capture thread goes on with its next poll.
                NLogger.Log.Error(string.Format("Error {0}", e));
            }
        }
    }
}
