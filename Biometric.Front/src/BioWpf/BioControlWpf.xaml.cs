/*
 * Runs a window that enrolls a user's fingerprints from a ZKFPEngX sensor and uploads them to the
 * biometric server. The constructor starts the sensor, hides every finger highlight and turns
 * already stored fingers green. Clicking a finger button stores its zero-based index in
 * _buttonNumber. Each capture reaches DoCapture, which previews the image and, while a finger is
 * selected, counts captures up to REGISTER_FINGER_COUNT before passing the last template to
 * DataBaseSend. DataBaseSend finds or creates the employee for UserIiko and posts the print, and
 * GreenButton then marks the finger done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Settings;
using libzkfpcsharp;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Biometric.Front.BioWpf
{
    public partial class BioControlWpf : Window
    {
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        private static User dialog { get; set; }
        private static BiometricApiClient _apiClient;
        /// <summary>
        /// Zero-based index of the chosen finger, 0 to 9, or -1 when none is chosen. Captures start
        /// enrollment only while it is not -1, and GreenButton resets it.
        /// </summary>
        private int _buttonNumber = -1;
        /// <summary>
        /// Set to true only by the Close handler, after the sensor has been stopped.
        /// </summary>
        public bool CloseWpf = false;
        /// <summary>
        /// Stays null when InitEngine fails, and the Close handler checks for that before stopping
        /// the engine.
        /// </summary>
        private ZKFPEngXControl.ZKFPEngX _ZK = null;
        /// <summary>
        /// True while captures for the selected finger are being counted. Enroll sets it, and
        /// DoCapture clears it once RegisterCount reaches REGISTER_FINGER_COUNT.
        /// </summary>
        private bool IsRegister = false;
        private int RegisterCount = 0;
        private int iFid = 1;
        private string _guidOrganization;
        public IUser UserIiko;
        /// <summary>
        /// Highlight images for fingers 1 to 10 in order, so list index i is the same zero-based
        /// finger number kept in _buttonNumber and sent to the server.
        /// </summary>
        private List<Image> images;

        //For scanner
        private int _zkDBHandle;
        /// <summary>
        /// Raw image bytes of the latest capture, which feed the preview bitmap.
        /// </summary>
        private byte[] FPBuffer;

        //Register 3 fingerprints
        const int REGISTER_FINGER_COUNT = 3;

        //for event
        const int MESSAGE_CAPTURED_OK = 1030;

        /// <summary>
        /// fingerprints are the user's already stored prints. Each one's Number, 0 to 9, turns its
        /// finger green and hides its button, and null means none are stored.
        /// </summary>
        public BioControlWpf(IUser userIiko, IEnumerable<FingerprintModel> fingerprints)
        {
            InitializeComponent();
            // Runs after InitializeComponent because InitScaner writes to Info, which exists only
            // once the components are loaded.
            InitScaner();

            UserIiko = userIiko;
            Topmost = true;

            images = new List<Image>
            {
                Finger1, Finger2, Finger3, Finger4, Finger5,
                Finger6, Finger7, Finger8, Finger9, Finger10
            };

            for (var f = 0; f < images.Count; f++)
            {
                images[f].Visibility = Visibility.Hidden;
            }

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

            if (fingerprints != null)
            {
                foreach (var finger in fingerprints)
                {
                    GreenButton(finger.Number);
                }
            }
        }

        /// <summary>
        /// Handles every sensor capture by reading the template and image from the engine, showing
        /// the image, and advancing the enrollment count. Only the template of the capture that
        /// completes the count is uploaded, while earlier captures just raise RegisterCount.
        /// </summary>
        private void DoCapture(bool ActionResult, object ATemplate)
        {
            try
            {
                var wgImageHandle = _ZK.GetHashCode();

                string temp = _ZK.GetTemplateAsString();

                int wgImageHeight = _ZK.ImageHeight;
                int wgImageWidth = _ZK.ImageWidth;

                object tem = new object();
                bool ret = _ZK.GetFingerImage(ref tem);

                FPBuffer = (byte[])tem;
                System.IO.MemoryStream stream1 = new System.IO.MemoryStream();

                // stream1 is filled by BitmapFormat.GetBitmap from the raw bytes and the engine's
                // width and height, then decoded as a System.Drawing bitmap for the PictureBox.
                BitmapFormat.GetBitmap(FPBuffer, wgImageWidth, wgImageHeight, ref stream1);

                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream1);

                PictureBoxFinger.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
                PictureBoxFinger.Image = bmp;
                // A selected finger starts enrollment on its first capture. Enroll does nothing
                // while IsRegister is already true, so later captures keep the running count.
                if (_buttonNumber != -1) Enroll();

                if (IsRegister)
                {
                    RegisterCount++;
                    // With REGISTER_FINGER_COUNT of 3, the first capture after selection makes the
                    // count 1 and asks for 2 more. The second makes it 2 and asks for 1 more, and
                    // the third reaches 3 and uploads.
                    if (RegisterCount >= REGISTER_FINGER_COUNT)
                    {
                        iFid++;
                        Info.Text = Properties.Resources.EnrollSuc;
                        PluginContext.Log.Info($"[BioControlWpf:DoCapture] Collected {RegisterCount} fp images");

                        // The buttons hidden during counting are shown again here, and GreenButton
                        // then hides the button of a finger whose upload succeeded.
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
                        DataBaseSend(temp, _buttonNumber);
                        // Resetting after the upload means the next selected finger starts a fresh
                        // count.
                        RegisterCount = 0;
                        IsRegister = false;
                    }
                    else
                    {
                        Info.Text =
                            $"{Properties.Resources.Press1} {REGISTER_FINGER_COUNT - RegisterCount} {Properties.Resources.Press2}";
                        PluginContext.Log.Info(
                            $"[BioControlWpf:DoCapture] You need to press the {REGISTER_FINGER_COUNT - RegisterCount} times fingerprint");
                        // Hiding the buttons keeps the selection from changing partway through a
                        // finger's captures, since only button clicks change it.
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
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so an error in one capture does not escape
                // the engine's event handler.
                PluginContext.Log.Error($"[BioControlWpf:DoCapture] Error {e}");
            }
        }

        /// <summary>
        /// Hides every highlight, then shows the one at position TabIndex minus 1 and stores that
        /// index in _buttonNumber. A TabIndex outside 1 to 10 leaves all highlights hidden and the
        /// previous selection in place.
        /// </summary>
        private void ChengeVisible(object sender, RoutedEventArgs e)
        {
            var button = (Button)e.OriginalSource;
            PluginContext.Log.Info($"[BioControlWpf:ChengeVisible] Clicked on finger number {button.TabIndex}");

            for (var i = 0; i < images.Count; i++)
            {
                images[i].Visibility = Visibility.Hidden;
                if (button.TabIndex == i + 1)
                {
                    PluginContext.Log.Info($"[BioControlWpf:ChengeVisible] Button for finger number {button.TabIndex} marked as pressed");
                    images[i].Visibility = Visibility.Visible;
                    _buttonNumber = i;
                }
            }
        }

        /// <summary>
        /// Starts the sensor's engine and its captures, each of which DoCapture handles.
        /// </summary>
        private void InitScaner()
        {
            _ZK = new ZKFPEngXControl.ZKFPEngX();
            _ZK.FPEngineVersion = "10";
            // FPEngineVersion is set before InitEngine, and any non-zero return from InitEngine is
            // treated as failure.
            if (_ZK.InitEngine() != 0)
            {
                PluginContext.Log.Error("[BioControlWpf:InitScaner] Can't initiate FP engine! Check the fingerprint sensor.");
                Info.Text = Properties.Resources.FailedFPInit;
                _ZK = null;
                return;
            }
            // The handler is attached before BeginCapture starts delivering captures.
            _ZK.OnCapture += DoCapture;
            _ZK.BeginCapture();
            Info.Text = Properties.Resources.PutFingerTitle;
        }

        /// <summary>
        /// Stops the sensor in reverse order of InitScaner: it detaches DoCapture, cancels
        /// capturing and ends the engine. These steps are skipped when the engine never started.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            if (_ZK != null)
            {
                _ZK.OnCapture -= DoCapture;
                _ZK.CancelCapture();
                _ZK.EndEngine();
            }
            CloseWpf = true;
            // This calls the window's own parameterless Close, not this handler, because the
            // argument lists differ.
            Close();
        }

        /// <summary>
        /// Starts a count of captures only when none is running, so a repeat call leaves
        /// RegisterCount untouched.
        /// </summary>
        private void Enroll()
        {
            if (!IsRegister)
            {
                IsRegister = true;
                RegisterCount = 0;
                Info.Text = Properties.Resources.Press3;
            }
        }

        /// <summary>
        /// Uploads a template for a zero-based finger number, creating the employee on the server
        /// first if needed. Any failed step logs and returns, which leaves the finger unmarked and
        /// _buttonNumber set, so the next capture starts a new count for the same finger.
        /// </summary>
        private void DataBaseSend(string finger, int fingerNumber)
        {
            if (finger is null || fingerNumber == -1)
            {
                PluginContext.Log.Error(
                    $"[BioControlWpf:DataBaseSend] Fingerprint template is null or fingerNumber is -1! Actual fingerNumber is {fingerNumber}");
                return;
            }

            try
            {
                // The client is rebuilt from the current settings on every upload.
                _apiClient = new BiometricApiClient(
                    new Uri(SettingsLoader.Instance.Settings.ServerAddress),
                    SettingsLoader.Instance.Settings.Timeout,
                    SettingsLoader.Instance.Settings.Login,
                    SettingsLoader.Instance.Settings.Pas
                );

                // The organization is matched by comparing its external id with the GuidOrg
                // setting.
                var organization = _apiClient
                    .GetOrganization()
                    .FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.Settings.GuidOrg);

                if (organization is null)
                {
                    PluginContext.Log.Error("[BioControlWpf:DataBaseSend] Failed to find organization with external id " + SettingsLoader.Instance.Settings.GuidOrg);
                    return;
                }

                var zones = _apiClient.GetZone().Where(z => z.Org == organization.Id);
                var orgunits = _apiClient.GetOrgUnit().Where(x => x.Org == organization.Id);

                if (zones is null || orgunits is null)
                {
                    PluginContext.Log.Error($"[BioControlWpf:DataBaseSend] Failed to collect zones or orgunits for organization with id  {organization.Id}");
                    return;
                }

                // Only a non-deleted employee whose external id equals the user's Id counts as
                // existing.
                var employee = _apiClient
                    .GetEmployee()
                    .FirstOrDefault(e => e.ExtId == UserIiko.Id && !e.IsDeleted);

                if (employee is null)
                {
                    // A new employee gets the user's card and Id, the host restaurant's department
                    // as its default unit, and access to every org unit and zone of the
                    // organization.
                    var employeeModel = new Employee
                    {
                        Card = UserIiko.Card,
                        ExtId = UserIiko.Id,
                        DefaultUnitId = PluginContext.Operations.GetHostRestaurant().DepartmentId,
                        IsDeleted = false,
                        Org = organization.Id,
                        AllowedUnits = orgunits.Select(u => u.Id).ToList(),
                        AllowedZones = zones.Select(u => u.Id).ToList()
                    };

                    var result = _apiClient.TryPostEmployee(employeeModel);

                    if (!result)
                    {
                        PluginContext.Log.Error("[BioControlWpf:DataBaseSend] Failed to sent employee " + JsonConvert.SerializeObject(employeeModel) + " to acs");
                        return;
                    }

                    PluginContext.Log.Info("[BioControlWpf:DataBaseSend] Employee with card " + employeeModel.Card + " was sent to acs");
                    
                    // The list is read again to get the employee's Id, which employeeModel does
                    // not carry and the fingerprint's Owner needs.
                    employee = _apiClient
                        .GetEmployee()
                        .FirstOrDefault(e => e.ExtId == UserIiko.Id && !e.IsDeleted);
                }

                if (employee is null)
                {
                    PluginContext.Log.Error($"[BioControlWpf:DataBaseSend] Failed to find employee with external id {UserIiko.Id} for user {UserIiko.Name}");
                    return;
                }

                // Number is the same zero-based index that GreenButton and the constructor read
                // back.
                var fingerprint = new FingerprintModel
                {
                    Number = fingerNumber,
                    Fingerprint = finger,
                    Owner = employee.Id
                };
                
                PluginContext.Log.Info($"[BioControlWpf:DataBaseSend] Sending fingerprints {fingerprint}");
                var isPosted = _apiClient.TryPostFingerprint(fingerprint);
                PluginContext.Log.Info($"[BioControlWpf:DataBaseSend] Sending fingerprints result - {isPosted}");

                if (!isPosted)
                {
                    return;
                }

                GreenButton(fingerNumber);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[BioControlWpf:DataBaseSend] Error {ex}");
            }
        }

        /// <summary>
        /// For Number 0 to 9, shows the green image of finger Number+1, hides that finger's
        /// highlight and button, and clears the selection. For example, 4 turns Finger5Green on.
        /// Any other value changes nothing, including _buttonNumber.
        /// </summary>
        public void GreenButton(int fingerNumber)
        {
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
    }
}
