using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Cache;
using Biometric.Front.Settings;
using Biometric.Front.WebBiometricApiClient;
using FrontHost;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using ZKFPEngXControl;

namespace Biometric.Front.Tests
{
    /// <summary>The menu buttons and device events of the plug-in as the host stand-in runs it; what a WPF window
    /// does runs here through the classes it calls.</summary>
    public partial class FrontPluginTests
    {
        private const string Restaurant = "6f1d2a10-0000-4000-8000-000000000001";
        private const string Kitchen = "6f1d2a10-0000-4000-8000-0000000000e1";
        private const string Anna = "6f1d2a10-0000-4000-8000-0000000000c1";
        private const string Boris = "6f1d2a10-0000-4000-8000-0000000000c2";
        private const string Vera = "6f1d2a10-0000-4000-8000-0000000000c4";

        /// <summary>Now, to the second.</summary>
        private static DateTime Now => DateTime.Today.AddSeconds((int)DateTime.Now.TimeOfDay.TotalSeconds);

        private string Sensor => Path.Combine(_folder, "SN-0001");

        /// <summary>Boris Cook's finger: the image whose template the server holds as his fingerprint.</summary>
        private byte[] BorisFinger => Convert.FromBase64String((string)Server.Data["acl/fingerprint"][0]["fingerprint"]);

        /// <summary>Another finger, one of its own for each seed.</summary>
        private static byte[] Finger(int seed)
        {
            var pixels = new byte[32 * 32];
            new Random(seed).NextBytes(pixels);
            return pixels;
        }

        /// <summary>Puts the finger on the sensor: its image appears in the sensor's folder.</summary>
        private void Scan(byte[] finger, string sensor = null)
        {
            var file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".png");
            using (var image = Image.LoadPixelData<L8>(finger, 32, 32))
                image.SaveAsPng(file);
            File.Move(file, Path.Combine(sensor ?? Sensor, Path.GetFileName(file)));
        }

        private static JObject RestoShift(int id, string employee, DateTime from, DateTime to) =>
            new JObject { ["id"] = id, ["employeeId"] = employee, ["departmentId"] = Restaurant, ["dateFrom"] = from.ToString("s"), ["dateTo"] = to.ToString("s"), ["is_deleted"] = false };

        /// <summary>A shift of the employee open in the plug-in's attendance cache, as a scan opened it.</summary>
        private void CacheShift(string employee, int id, DateTime from)
        {
            if (!_cached.ContainsKey("attendancecache.json"))
                _cached["attendancecache.json"] = new JObject();
            _cached["attendancecache.json"][employee] = new JObject
            {
                ["Item1"] = new JObject { ["Id"] = id.ToString(), ["EmployeeId"] = employee, ["DepartmentId"] = Restaurant, ["DateFrom"] = from, ["DateTo"] = from },
                ["Item2"] = true,
            };
        }

        private string[] CachedShifts() => ((JObject)Cached("attendancecache.json")).Properties().Select(p => p.Name).ToArray();

        private DateTime ShiftEnd(int id) => (DateTime)Server.Data["resto_attendance"].Single(a => (int)a["id"] == id)["dateTo"];

        /// <summary>Gives the user these roles of the host, those it does not have yet made first in its list.</summary>
        private void Roles(string user, params string[] roles)
        {
            var all = (JArray)_hostData["roles"];
            foreach (var role in roles.Where(r => all.All(a => (string)a["name"] != r)))
                all.Insert(0, new JObject { ["id"] = Guid.NewGuid(), ["name"] = role });
            _hostData["users"].Single(u => (string)u["id"] == user)["roles"] = new JArray(roles.Select(r => all.Single(a => (string)a["name"] == r)["id"]));
        }

        /// <summary>The face terminal of the organisation's unit is the terminal stand-in; the plug-in listens
        /// for its events on a port of its own.</summary>
        private TerminalStandIn FaceTerminal(Action<JObject> change = null)
        {
            var terminal = _terminal = new TerminalStandIn();
            _ownServer = new ServerStandIn(d =>
            {
                d["controllers"][0]["connection_properties"] = new JObject
                {
                    ["Ip"] = "127.0.0.1", ["WebPort"] = terminal.Port, ["ApiPort"] = ServerStandIn.FreePort(), ["Login"] = "admin", ["Pass"] = "admin",
                }.ToString();
                change?.Invoke(d);
            });
            return terminal;
        }

        /// <summary>The plug-in's own classes in this process, as its windows reach them: the host's services on
        /// this run's folder and the settings loaded from this test's server.</summary>
        private void InThisProcess()
        {
            new HostServices(Path.Combine(_folder, "host.json"));
            // as the plug-in's constructor leaves them before any window opens
            BiometricApiClient.Headers = new System.Collections.Generic.Dictionary<string, string>();
            var settings = (SettingsBase)typeof(BiometricPlugin).Assembly.GetType("Biometric.Front.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["BiometricServerAddress"] = $"http://127.0.0.1:{Server.Port}/";
            SettingsLoader.Instance.LoadSettings();
            new IikoBiometricApiClient().Configure();
        }

        /// <summary>Close: the cache drops the shift the POS server has closed; the window lists the open one and
        /// its button closes it at the time given.</summary>
        [Fact]
        public void CloseOpenAttendancesListsTheOpenShiftsAndClosesOne()
        {
            var from = Now.AddHours(-2);
            _ownServer = new ServerStandIn(d => d["resto_attendance"] = new JArray(RestoShift(1, Anna, from, from), RestoShift(2, Boris, from, from.AddHours(8))));
            CacheShift(Anna, 1, from);
            CacheShift(Boris, 2, from);
            Start();
            Press("Close");
            WaitForLine("Attendance 2 for employee Boris Cook already closed in iiko. Remove it from cache.");
            // the window (OpenedAttendanceWPF) cannot open: Mono has no WPF
            WaitForLine("[host] the button failed: NotImplementedException");
            Close();
            Assert.Equal(new[] { Anna }, CachedShifts());

            // AttendanceCache is made once a process: no other test of this class touches it
            InThisProcess();
            var rows = AttendanceCache.Instance.Cache.Items.Select(a => (PluginContext.Operations.GetUserById(new Guid(a.Item1.EmployeeId)).Name, a.Item1.DateFrom));
            Assert.Equal(new[] { ("Anna Admin", from) }, rows);
            AttendanceCache.Instance.Cache.TryGetById(new Guid(Anna), out var shift);
            shift.Item1.DateTo = from.AddHours(1);
            Assert.True(shift.Item2 && new IikoBiometricApiClient().CloseAttendance(shift.Item1));
            AttendanceCache.Instance.Cache.Delete(new Guid(Anna));
            Assert.Equal(from.AddHours(1), ShiftEnd(1));
            Assert.Empty(AttendanceCache.Instance.Cache.Items);
        }

        /// <summary>Employee registration: the window (SearchUserWPF) opens for an ACS user; behind it a card is
        /// made for an employee without one and three scans of a finger are sent to the server; the next start
        /// knows the finger.</summary>
        [Fact]
        public void RegisterEmployeeSendsTheFingerprintThatTheNextStartKnows()
        {
            _ownServer = new ServerStandIn(null);
            Start();
            Press("Employee registration");
            WaitForLine("[host] the button failed: NotImplementedException");
            Assert.Equal(0, Lines("Employee does not match!"));
            Close();

            InThisProcess();
            Assert.True(new IikoBiometricApiClient().NewCard(Vera));
            var card = (string)Server.Data["resto_employee"].Single(e => (string)e["id"] == Vera)["cardNumber"];
            Assert.Matches("^[0-9]+$", card);

            // BioControlWpf: three captures of the chosen finger, the last one's template sent
            var sensor = Directory.CreateDirectory(Path.Combine(_folder, "SN-0002")).FullName;
            Environment.SetEnvironmentVariable(ZKFPEngX.ScanFolderSetting, sensor);
            var zk = new ZKFPEngX { FPEngineVersion = "10" };
            Assert.Equal(0, zk.InitEngine());
            var captures = 0;
            zk.OnCapture += (taken, template) => Interlocked.Increment(ref captures);
            Task.Run(zk.BeginCapture).Wait();
            for (var i = 1; i <= 3; i++)
            {
                Scan(Finger(4), sensor);
                Assert.True(SpinWait.SpinUntil(() => captures == i, 10000));
            }
            var fingerprint = zk.GetTemplateAsString();
            zk.EndEngine();
            var settings = SettingsLoader.Instance.Settings;
            var api = new BiometricApiClient(new Uri(settings.ServerAddress), settings.Timeout, settings.Login, settings.Pas);
            var organization = api.GetOrganization().Single(o => o.ExtId == settings.GuidOrg);
            Assert.True(api.TryPostEmployee(new Employee
            {
                Card = card,
                ExtId = new Guid(Vera),
                DefaultUnitId = PluginContext.Operations.GetHostRestaurant().DepartmentId,
                Org = organization.Id,
                AllowedUnits = api.GetOrgUnit().Where(u => u.Org == organization.Id).Select(u => u.Id).ToList(),
                AllowedZones = api.GetZone().Where(z => z.Org == organization.Id).Select(z => z.Id).ToList(),
            }));
            var employee = api.GetEmployee().Single(e => e.ExtId == new Guid(Vera) && !e.IsDeleted);
            // the window only logs this result: the client counts 200 as success, the server stand-in answers 201
            api.TryPostFingerprint(new FingerprintModel { Number = 0, Fingerprint = fingerprint, Owner = employee.Id });

            // the POS hands the new card to the front; the next start reads the fingerprint into its caches
            _hostData["users"].Single(u => (string)u["id"] == Vera)["card"] = card;
            Start();
            WaitForLine("ZK synchronization complete!");
            Assert.Contains(Cached("fingerprintCache.json"), f => (int)f["owner"] == employee.Id);
            Scan(Finger(4));
            Assert.EndsWith("Attendance open was registered", WaitForLine("[host notification] Biometric Plugin: Vera Waiter"));
            Close();
        }

        /// <summary>Time control: Boris Cook's first scan opens his shift at the POS server in his preferred
        /// department, the next one closes it; both go to the server as events.</summary>
        [Fact]
        public void AFingerprintOpensTheShiftAndTheNextClosesIt()
        {
            _ownServer = new ServerStandIn(null);
            Start();
            WaitForLine("ZK synchronization complete!");
            Scan(BorisFinger);
            Assert.EndsWith("Attendance open was registered", WaitForLine("[host notification] Biometric Plugin: Boris Cook"));
            Assert.Equal(new[] { Boris }, CachedShifts());
            var shift = Server.Data["resto_attendance"].Single();
            Assert.Equal((Boris, Kitchen, "Opened with Biometric"), ((string)shift["employeeId"], (string)shift["departmentId"], (string)shift["comment"]));

            Scan(BorisFinger);
            Assert.EndsWith("Attendance close was registered", WaitForLine("[host notification] Biometric Plugin: Boris Cook", 2));
            Close();
            Assert.Empty(CachedShifts());
            shift = Server.Data["resto_attendance"].Single();
            Assert.True((DateTime)shift["dateTo"] > (DateTime)shift["dateFrom"]);
            Assert.Equal("Closed with Biometric", (string)shift["comment"]);
            Assert.Equal(new[] { 0, 1 }, Server.Data["acl/event"].Select(e => (int)e["event_type"]));
        }

        /// <summary>Sign-in: a finger the sensor does not know gets the host's message; Boris Cook's signs him in,
        /// and no shift is opened.</summary>
        [Fact]
        public void AFingerprintSignsTheEmployeeIn()
        {
            Start(("TimeControl", "False"), ("FingerMain", "True"));
            WaitForLine("ZK synchronization complete!");
            Scan(Finger(9));
            WaitForLine("[host warning] Biometric Plugin: Not recognized. Try again");
            Scan(BorisFinger);
            WaitForLine("[host] Boris Cook signed in");
            Close();
            Assert.Equal(0, Lines("Attendance open"));
        }

        /// <summary>Face time control: the terminal learns the employees, Anna Admin's face, the check-in and
        /// check-out keys and where to send events, past Vera Waiter's record, which has no card and so no face
        /// there; Boris Cook's check-in opens his shift, his check-out closes it; a key that is neither is
        /// refused; a card the terminal does not hold is nobody's, not that of Vera Waiter.</summary>
        [Fact]
        public void TheFaceTerminalsCheckInOpensTheShiftAndCheckOutClosesIt()
        {
            var terminal = FaceTerminal(d =>
            {
                ((JArray)d["acl/employee"]).Add(new JObject
                {
                    ["id"] = 4, ["card"] = null, ["ext_id"] = Vera, ["default_unit_id"] = Restaurant, ["org"] = 1,
                    ["allowed_units"] = new JArray(1), ["allowed_zones"] = new JArray(1), ["is_deleted"] = false,
                });
            });
            Start(("TimeControl", "False"), ("FaceScannerTimeControl", "True"));
            WaitForLine("Hikvision synchronization complete!");
            terminal.Swipe("999999", 1);
            WaitForLine("User with card  not found in front api!");
            terminal.Swipe("100002", 3);
            WaitForLine("Attendance event action not specified");
            terminal.Swipe("100002", 1);
            Assert.EndsWith("Attendance open was registered", WaitForLine("[host notification] Biometric Plugin: Boris Cook"));
            terminal.Swipe("100002", 2);
            Assert.EndsWith("Attendance close was registered", WaitForLine("[host notification] Biometric Plugin: Boris Cook", 2));
            Close();
            var shift = Server.Data["resto_attendance"].Single();
            Assert.Equal((Boris, "Closed with Biometric"), ((string)shift["employeeId"], (string)shift["comment"]));
            Assert.Empty(CachedShifts());
        }

        /// <summary>Face sign-in: the employee whose card the terminal read is signed in to the host.</summary>
        [Fact]
        public void TheFaceTerminalSignsTheEmployeeIn()
        {
            var terminal = FaceTerminal();
            Start(("TimeControl", "False"), ("FaceScannerMain", "True"));
            WaitForLine("Hikvision synchronization complete!");
            terminal.Swipe("100002", 1);
            WaitForLine("[host] Boris Cook signed in");
            Close();
        }

        /// <summary>By event: a check-out with no open shift is already closed; a check-in while a shift is open
        /// closes it a minute before the check-in and opens a new one at the check-in.</summary>
        [Fact]
        public void ACheckInOverAnOpenShiftClosesItAndOpensANewOne()
        {
            var from = Now.AddHours(-2);
            var terminal = FaceTerminal(d => d["resto_attendance"] = new JArray(RestoShift(1, Boris, from, from)));
            CacheShift(Boris, 1, from);
            Start(("TimeControl", "False"), ("FaceScannerTimeControl", "True"));
            WaitForLine("Hikvision synchronization complete!");
            terminal.Swipe("100001", 2);
            Assert.EndsWith("Attendance was already closed", WaitForLine("[host error] Biometric Plugin: Anna Admin"));
            terminal.Swipe("100002", 1);
            Assert.EndsWith("Attendance open was registered", WaitForLine("[host notification] Biometric Plugin: Boris Cook", 2));
            Close();
            var shifts = Server.Data["resto_attendance"];
            var (closed, opened) = (shifts[0], shifts[1]);
            Assert.Equal((from, "Closed with Biometric"), ((DateTime)closed["dateFrom"], (string)closed["comment"]));
            Assert.Equal(((DateTime)opened["dateFrom"], "Opened with Biometric"), ((DateTime)opened["dateTo"], (string)opened["comment"]));
            Assert.Equal(TimeSpan.FromMinutes(1), (DateTime)opened["dateFrom"] - (DateTime)closed["dateTo"]);
            Assert.Equal(new[] { Boris }, CachedShifts());
        }

        /// <summary>MultiControl: an employee whose role mode is Main signs in and opens no shift; with another mode
        /// the scan opens the shift and signs nobody in.</summary>
        [Theory]
        [InlineData(2, "the Main mode is set for the employee Boris Cook")]
        [InlineData(1, "Attendance open was registered")]
        public void InMultiControlTheRoleModeChoosesSignInOrTimeControl(int mode, string outcome)
        {
            _ownServer = new ServerStandIn(d => d["acl/role"][0]["mode"] = mode);
            Start(("TimeControl", "False"), ("MultiControl", "True"));
            WaitForLine("ZK synchronization complete!");
            Scan(BorisFinger);
            WaitForLine(outcome);
            Close();
            Assert.Equal(mode == 2 ? (1, 0) : (0, 1), (Lines("[host] Boris Cook signed in"), Lines("Attendance open")));
        }

        /// <summary>Closing shifts needs the ACS or mngrASC role, registration ACS.</summary>
        [Theory]
        [InlineData("Cook", 2)]
        [InlineData("mngrASC", 1)]
        public void TheMenuButtonsAskForTheUsersRole(string role, int refused)
        {
            _hostData["currentUser"] = Boris;
            Roles(Boris, role);
            Start();
            Press("Close");
            _host.StandardInput.WriteLine("Employee registration");
            WaitForLine("[host] running", 3);
            Close();
            Assert.Equal(refused, Lines("[host warning] Biometric Plugin: Employee does not match!"));
            // past the check, the close window is what fails under Mono
            Assert.Equal(2 - refused, Lines("[host] the button failed"));
        }

        /// <summary>A close the POS server refuses (it does not know the shift) keeps the shift in the cache; the
        /// next scan sends the close again.</summary>
        [Fact]
        public void AFailedCloseIsSentAgainByTheNextScan()
        {
            var from = Now.AddHours(-1);
            _ownServer = new ServerStandIn(null);
            CacheShift(Boris, 1, from);
            Start();
            WaitForLine("ZK synchronization complete!");
            Scan(BorisFinger);
            WaitForLine("Attendance was not closed for user Boris Cook");
            Assert.Equal(new[] { Boris }, CachedShifts());

            using (var pos = new WebClient { BaseAddress = $"http://127.0.0.1:{Server.Port}/resto/api/" })
            {
                var key = pos.UploadString("auth?login=front&pass=ca33ec580ed3e5aea78cf96c04439914ca9513e6", "");
                pos.UploadString("employees/attendance/create?key=" + key, new XElement("attendance",
                    new XElement("employeeId", Boris), new XElement("dateFrom", from.ToString("s")), new XElement("dateTo", from.ToString("s"))).ToString());
            }
            Scan(BorisFinger);
            WaitForLine("Attendance close was registered");
            Close();
            Assert.Empty(CachedShifts());
            Assert.True(ShiftEnd(1) > from);
        }

        /// <summary>A scan closing a shift longer than the role's limit ends it at its start plus the limit (12
        /// hours for the cook). Boris's first role (Waiter) has no role mode, so the hourly check leaves it.</summary>
        [Fact]
        public void AScanClosesAShiftPastTheRoleLimitAtTheLimit()
        {
            var from = Now.AddHours(-13);
            _ownServer = new ServerStandIn(d => d["resto_attendance"] = new JArray(RestoShift(1, Boris, from, from)));
            Roles(Boris, "Waiter", "Cook");
            CacheShift(Boris, 1, from);
            _cached["roleCache.json"] = Server.Data["acl/role"];
            Start();
            WaitForLine("ZK synchronization complete!");
            Scan(BorisFinger);
            WaitForLine("Attendance close was registered");
            Close();
            Assert.Equal(from.AddHours(12), ShiftEnd(1));
        }

        /// <summary>The hourly check closes a shift that has run past its role's limit (12 hours for the cook) at
        /// its start plus the limit; a shift whose employee has no role mode stays open.</summary>
        [Fact]
        public void AShiftPastTheRoleLimitIsClosedAtTheLimit()
        {
            var from = Now.AddHours(-13);
            _ownServer = new ServerStandIn(d => d["resto_attendance"] = new JArray(RestoShift(1, Boris, from, from), RestoShift(2, Anna, from, from)));
            CacheShift(Boris, 1, from);
            CacheShift(Anna, 2, from);
            _cached["roleCache.json"] = Server.Data["acl/role"];
            Start();
            WaitForLine($"Attendance of employee {Boris} from");
            Close();
            Assert.Equal(from.AddHours(12), ShiftEnd(1));
            Assert.Equal(new[] { Anna }, CachedShifts());
        }

        /// <summary>With the limit by work hours, a start after the end of work closes the shifts begun before it
        /// at the end of work.</summary>
        [Fact]
        public void AStartAfterTheEndOfWorkClosesTheShiftsAtTheEndOfWork()
        {
            var from = DateTime.Today.AddHours(-2);
            _ownServer = new ServerStandIn(d =>
            {
                var server = d["org_auth/server"][0];
                var settings = JObject.Parse((string)server["plugin_settings"]);
                settings["UseAttendanceDurationLimitByWorkHours"] = true;
                settings["WorkHoursEndTime"] = "2000-01-01T00:00:00";
                server["plugin_settings"] = settings.ToString();
                d["resto_attendance"] = new JArray(RestoShift(1, Anna, from, from));
            });
            CacheShift(Anna, 1, from);
            Start();
            WaitForLine($"Attendance of employee {Anna} from");
            Close();
            Assert.Equal(DateTime.Today, ShiftEnd(1));
            Assert.Empty(CachedShifts());
        }
    }
}
