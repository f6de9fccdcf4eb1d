/*
 * Tests the plug-in's shift handling against the POS server: closing shifts by role limit and by
 * working hours, a shift opened and closed from a fingerprint scan, and the close dialog. Each
 * test seeds resto_attendance on the server and the plug-in's cache files, starts a host, then
 * checks each record's dateTo and which users remain in attendancecache.json. The static helpers
 * build shift records and cache entries from (id, user, from) tuples, and the user-id constants
 * are also used by the other test files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Cache;
using Biometric.Back.iikoApi;
using Biometric.Back.Settings;
using Biometric.Back.TimeControl;
using Biometric.External.ExternalModels;
using libzkfpcsharp;
using Newtonsoft.Json.Linq;
using Resto.Data;
using Resto.Framework.Data;
using Xunit;
using static Biometric.Back.Tests.BackOffice;

namespace Biometric.Back.Tests
{
    /// <summary>
    /// Shifts in the host stand-in: opened and closed on the POS server stand-in by the plug-in's services
    /// and by what the time-control windows run, with the plug-in's cache of open shifts and its retry queue.
    /// </summary>
    public class ShiftTests
    {
        /// <summary>
        /// Ids of the host's users admin, acs, manager and cook; shifts and employees refer to
        /// users by these.
        /// </summary>
        public const string Admin = "5b0a7e30-0000-4000-8000-0000000000c1";
        public const string Acs = "5b0a7e30-0000-4000-8000-0000000000c2";
        public const string Manager = "5b0a7e30-0000-4000-8000-0000000000c3";
        public const string Cook = "5b0a7e30-0000-4000-8000-0000000000c4";
        private const string Department = "5b0a7e30-0000-4000-8000-000000000002";
        /// <summary>
        /// Seconds are dropped, so times typed into the dialog as dd-MM-yyyy HH:mm and times
        /// written in the 's' format compare equal to values built from Now.
        /// </summary>
        private static readonly DateTime Now = DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute);

        [Fact]
        public void RoleLimit_ClosesAShiftPastItsRolesMaximumAtTheMaximum_AndNoShiftOfAUserWithoutALimitedRole()
        {
            // Open 13 hours: the cook's shift is closed at from plus 12 hours, while the manager's
            // and acs's shifts stay open with dateTo equal to dateFrom.
            var from = Now.AddHours(-13);
            using (var office = new BackOffice(server: d => d["resto_attendance"] = Shifts((1, Cook, from), (2, Manager, from), (3, Acs, from))))
            {
                office.Cache("attendancecache.json", Open((1, Cook, from, true), (2, Manager, from, true), (3, Acs, from, true)));
                using (office.Start("admin"))
                {
                    // Waits for the role-limit pass to log its end before reading the records.
                    Until(office.PluginLog, log => log.Contains("CloseAttendancesExceedingRoleLimit] All attendance is verified"));

                    Assert.Equal(new[] { from.AddHours(12), from, from }, office.Records("resto_attendance").Select(a => (DateTime)a["dateTo"]));
                    // Only the cook leaves the cache; the manager and acs stay.
                    Assert.Equal(new[] { Manager, Acs }, CachedShifts(office));
                }
            }
        }

        [Fact]
        public void WorkHours_AtStartCloseAShiftOpenedBeforeYesterdaysEndAtThatEnd_AndDailyTheRest()
        {
            // If Now is 10:00 today, from is 08:00 two days ago, which lies before yesterday
            // 00:00.
            var from = Now.AddHours(-50);
            using (var office = new BackOffice(server: d =>
                   {
                       d["resto_attendance"] = Shifts((1, Cook, from), (2, Admin, Now));
                       WorkHours(d, closeAsOpened: false);
                   }))
            {
                office.Cache("attendancecache.json", Open((1, Cook, from, true), (2, Admin, Now, true)));
                using (var host = office.Start("admin"))
                {
                    // At start, the cook's shift is closed at yesterday 00:00, while the admin's
                    // shift, opened now, keeps dateTo equal to Now.
                    Assert.Equal(new[] { DateTime.Today.AddDays(-1), Now }, office.Records("resto_attendance").Select(a => (DateTime)a["dateTo"]));
                    Assert.Equal(new[] { Admin }, CachedShifts(office));

                    // The daily run closes the admin's remaining shift at the current time.
                    host.Run(_ => { BiometricPlugin.LimitAttendanceDurationService.CloseAttendanceByWorkHours(); return null; });

                    // The admin's shift now ends within the last minute.
                    Assert.InRange((DateTime)office.Records("resto_attendance")[1]["dateTo"], DateTime.Now.AddMinutes(-1), DateTime.Now);
                    Assert.Empty(CachedShifts(office));
                }
            }
        }

        [Fact]
        public void WorkHours_WithShiftsClosedAsOpened_OnlyForgetTheShifts()
        {
            var from = Now.AddHours(-50);
            using (var office = new BackOffice(server: d =>
                   {
                       d["resto_attendance"] = Shifts((1, Cook, from), (2, Admin, Now));
                       WorkHours(d, closeAsOpened: true);
                   }))
            {
                office.Cache("attendancecache.json", Open((1, Cook, from, true), (2, Admin, Now, true)));
                using (var host = office.Start("admin"))
                {
                    // The cook already leaves the cache at start, although its record is not
                    // changed.
                    Assert.Equal(new[] { Admin }, CachedShifts(office));

                    host.Run(_ => { BiometricPlugin.LimitAttendanceDurationService.CloseAttendanceByWorkHours(); return null; });

                    Assert.Empty(CachedShifts(office));
                    // No record changes: both keep dateTo equal to dateFrom, yet both users are
                    // dropped from the cache.
                    Assert.Equal(new[] { from, Now }, office.Records("resto_attendance").Select(a => (DateTime)a["dateTo"]));
                }
            }
        }

        [Fact]
        public void ShiftByFinger_IdentifiesTheScanOpensAndClosesTheShift_AndTheCloseSendsTheQueuedShifts()
        {
            // What the OpenCloseWithFinger window runs (WPF, not under Mono): the server's fingerprints go into
            // the reader's database, a scan names the employee, the POS user of that card gets the shift.
            var queued = Now.AddHours(-3);
            // Admin shift 1 opened 3 hours ago; tosendcache holds its close with dateTo an hour
            // ago, still waiting to be sent.
            using (var office = new BackOffice(server: d => d["resto_attendance"] = Shifts((1, Admin, queued))))
            {
                office.Cache("tosendcache.json", new[] { new JObject { ["Item1"] = Shift(1, Admin, queued, Now.AddHours(-1)), ["Item2"] = true } });
                // One white pixel on a blank image; both files hold the same pixels, so they give
                // the same hash and the second scan matches the first.
                var scan = new Bitmap(30, 40);
                scan.SetPixel(3, 4, Color.White);
                Directory.CreateDirectory(Path.Combine(office.Folder, "scans"));
                scan.Save(Path.Combine(office.Folder, "scans", "1.png"));
                scan.Save(Path.Combine(office.Folder, "scans", "2.png"));
                using (var host = office.Start("admin"))
                {
                    var shift = host.Run(_ =>
                    {
                        var client = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                        zkfp2.Init();
                        var reader = zkfp2.OpenDevice(0);
                        var image = new byte[300 * 400];
                        var template = new byte[2048];
                        var size = template.Length;
                        zkfp2.AcquireFingerprint(reader, image, template, ref size);
                        // The first scan's template is posted as finger 1 of employee 1, whose
                        // card turns out to be the cook's.
                        client.TryPostFingerprint(new FingerprintModel { Number = 1, Fingerprint = zkfp2.BlobToBase64(template, size), Owner = 1 });

                        // The reader's database is keyed by the server's fingerprint ids, so
                        // DBIdentify gives back an id GetFingerprint can look up.
                        var database = zkfp2.DBInit();
                        foreach (var finger in client.GetFingerprint())
                            zkfp2.DBAdd(database, finger.Id, Convert.FromBase64String(finger.Fingerprint));
                        // size is reset to the buffer length before the second scan.
                        size = template.Length;
                        zkfp2.AcquireFingerprint(reader, image, template, ref size);
                        int id = 0, score = 0;
                        zkfp2.DBIdentify(database, template, ref id, ref score);
                        var card = client.GetEmployee(client.GetFingerprint(id).Owner).Card;
                        var user = EntityManager.INSTANCE.GetAll<User>().Single(u => u.AuthCard.Slip == card);

                        var pos = new IikoBiometricApiClient();
                        var attendance = new IikoAttendance { DateFrom = DateTime.Now, DateTo = DateTime.Now, EmployeeId = user.Id.ToString(), DepartmentId = SettingsLoader.Instance.GuidOrg, Comment = "Opened with Biometric" };
                        pos.OpenAttendance(attendance, out var opened, true);
                        // The opened shift is cached as present on the server, and the close below
                        // works from the cached copy.
                        AttendanceCache.Instance.Cache.AddOrUpdate(user.Id, Tuple.Create(opened, true));
                        AttendanceCache.Instance.Cache.TryGetById(user.Id, out var open);
                        open.Item1.DateTo = DateTime.Now;
                        var closed = pos.CloseAttendance(open.Item1, checkCache: true);
                        AttendanceCache.Instance.Cache.Delete(user.Id);
                        return $"{user.LoginName} {opened.Id} {closed}";
                    });

                    // The cook's new shift gets id 2, after the seeded id 1, and the close reports
                    // True.
                    Assert.Equal("cook 2 True", shift);
                    var shifts = office.Records("resto_attendance");
                    Assert.Equal((Cook, "Opened with Biometric"), ((string)shifts[1]["employeeId"], (string)shifts[1]["comment"]));
                    Assert.True((DateTime)shifts[1]["dateTo"] > (DateTime)shifts[1]["dateFrom"]);
                    // Closing also sent the queued close of shift 1 and emptied tosendcache.
                    Assert.Equal(Now.AddHours(-1), (DateTime)shifts[0]["dateTo"]);
                    Assert.Equal("[]", File.ReadAllText(CacheFile(office, "tosendcache.json")));
                }
            }
        }

        [Fact]
        public void CloseDialog_RefusesATimeBeforeTheOpening_ThenClosesTheShiftOrCreatesItWhole()
        {
            var from = Now.AddHours(-2);
            using (var office = new BackOffice(server: d => d["resto_attendance"] = Shifts((1, Cook, from))))
            {
                // The cook's shift exists on the server; the admin's, id 0, is only in the cache,
                // with Item2 false.
                office.Cache("attendancecache.json", Open((1, Cook, from, true), (0, Admin, from, false)));
                using (var host = office.Start("admin"))
                {
                    // A time an hour before the opening is refused, so both shifts stay cached.
                    host.Answer(nameof(CloseAttendanceDialogWindow), new[] { $"dateTimePicker1={from.AddHours(-1):dd-MM-yyyy HH:mm}" }, "SaveToFileButton");
                    host.Run(CloseShift, "cook");
                    Assert.Equal(2, CachedShifts(office).Length);

                    host.Answer(nameof(CloseAttendanceDialogWindow), new[] { $"dateTimePicker1={from.AddHours(1):dd-MM-yyyy HH:mm}" }, "SaveToFileButton");
                    host.Run(CloseShift, "cook");
                    // The admin's shift, unknown to the server, is created with both its opening
                    // and closing times as the second record.
                    host.Run(CloseShift, "admin");

                    Assert.Empty(CachedShifts(office));
                    Assert.Equal(new[] { (Cook, from, from.AddHours(1)), (Admin, from, from.AddHours(1)) },
                        office.Records("resto_attendance").Select(a => ((string)a["employeeId"], (DateTime)a["dateFrom"], (DateTime)a["dateTo"])));
                }
            }
        }

        // The open-shifts grid's ❌ (the grid itself does not come up under Mono): the dialog for the user's shift.
        private static string CloseShift(string login)
        {
            // The dialog is given the cached opening time, against which the chosen closing time
            // is checked.
            var user = EntityManager.INSTANCE.GetAll<User>().Single(u => u.LoginName == login);
            AttendanceCache.Instance.Cache.TryGetById(user.Id, out var shift);
            return new CloseAttendanceDialogWindow(user, shift.Item1.DateFrom).ShowDialog().ToString();
        }

        /// <summary>
        /// Each record has dateTo equal to dateFrom, which these tests treat as a shift that is
        /// still open.
        /// </summary>
        public static JArray Shifts(params (int Id, string User, DateTime From)[] shifts) =>
            new JArray(shifts.Select(s => { var o = Shift(s.Id, s.User, s.From, s.From); o["is_deleted"] = false; return o; }));

        /// <summary>The plug-in's cache of open shifts: per user the shift and whether the POS server has it.</summary>
        public static JObject Open(params (int Id, string User, DateTime From, bool OnServer)[] shifts) =>
            new JObject(shifts.Select(s => new JProperty(s.User, new JObject { ["Item1"] = Shift(s.Id, s.User, s.From, s.From), ["Item2"] = s.OnServer })));

        /// <summary>
        /// Times use the sortable 's' format, yyyy-MM-ddTHH:mm:ss, with no time zone.
        /// </summary>
        private static JObject Shift(int id, string user, DateTime from, DateTime to) => new JObject
        {
            ["id"] = id, ["employeeId"] = user, ["departmentId"] = Department,
            ["dateFrom"] = from.ToString("s"), ["dateTo"] = to.ToString("s"), ["comment"] = "Opened with Biometric",
        };

        /// <summary>
        /// The cache's property names are user ids, which are returned in file order.
        /// </summary>
        public static string[] CachedShifts(BackOffice office) =>
            JObject.Parse(File.ReadAllText(CacheFile(office, "attendancecache.json"))).Properties().Select(p => p.Name).ToArray();

        /// <summary>
        /// config and iiko are joined with a literal backslash rather than Path.Combine.
        /// </summary>
        private static string CacheFile(BackOffice office, string name) =>
            Path.Combine(string.Concat(Path.Combine(office.Folder, "config"), "\\iiko"), name);

        // Shifts close at the end of working hours, at midnight.
        private static void WorkHours(JObject server, bool closeAsOpened)
        {
            // plugin_settings is stored as a JSON string, so it is parsed, changed and written
            // back as a string.
            var record = server["org_auth/server"][0];
            var settings = JObject.Parse((string)record["plugin_settings"]);
            settings["UseAttendanceDurationLimitByWorkHours"] = true;
            settings["CloseAttendancesAsOpened"] = closeAsOpened;
            settings["WorkHoursEndTime"] = "2026-01-01T00:00:00";
            record["plugin_settings"] = settings.ToString();
        }
    }
}
