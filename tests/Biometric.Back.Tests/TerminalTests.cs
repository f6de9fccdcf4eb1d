/*
 * Runs the face-terminal jobs against a Terminal process and a BackOffice whose controllers list
 * points at it. Each test registers controllers with Terminal.Controller, starts the host as
 * admin, and runs plug-in or device-client code through host.Run, passing the terminal's web port
 * as the string argument. Results are checked on the terminal through the Users search over that
 * web port, and on the server through Records. The face scanner test feeds each event two ways, a
 * swipe on the terminal's event port and a card number dropped into the alarms folder. It then
 * polls with Until, because the plug-in's reaction arrives after the call returns.
 */
using System;
using System.Linq;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Employees;
using Biometric.Back.Settings;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Models;
using Newtonsoft.Json.Linq;
using Resto.Data;
using Resto.Framework.Data;
using Xunit;
using static Biometric.Back.Tests.BackOffice;
using static Biometric.Back.Tests.ShiftTests;

namespace Biometric.Back.Tests
{
    /// <summary>
    /// Jobs with the Hikvision terminal stand-in: the face employees tab's (the tab does not open under
    /// Mono: it holds the WPF loading bar, so what it runs is run in the plug-in as the host started it)
    /// and the face scanner of time control.
    /// </summary>
    public class TerminalTests
    {
        /// <summary>
        /// controller_model numbers put on the server's controllers: the face scanner test uses 3,
        /// enrolment and deletion 1, and the face import 0.
        /// </summary>
        private const int Csmae1r = 0, Hikvision = 1, FaceScanner = 3;

        [Fact]
        public void FaceScanner_ACardReadAtTheChosenTerminalOpensTheShiftOnCheckInAndClosesItOnCheckOut()
        {
            // The server holds a single controller titled Face scanner; the cached choice below
            // matches it by that title and the loopback address.
            using (var terminal = new Terminal())
            using (var office = new BackOffice(server: d => d["controllers"] = new JArray(terminal.Controller(1, "Face scanner", FaceScanner))))
            {
                // The terminal chosen on the time control tab earlier ("title; address"), from which the start builds the listener.
                office.Cache("settingsTimeControlCache.json", new[] { "Face scanner; 127.0.0.1" });
                using (var host = office.Start("admin"))
                {
                    // Configures the terminal's attendance labels checkIn and checkOut through the
                    // device client on the web port before any swipe is made.
                    host.Run(port =>
                    {
                        var client = new Client("127.0.0.1", int.Parse(port), "admin", "admin");
                        client.SetCheckInConfiguration(new SetAttendanceStatus { Attendance = new AttendanceLabel { Enable = true, AttendanceStatus = "checkIn", Label = "In" } });
                        client.SetCheckInConfiguration(new SetAttendanceStatus { Attendance = new AttendanceLabel { Enable = true, AttendanceStatus = "checkOut", Label = "Out" } });
                        return null;
                    }, terminal.Port.ToString());

                    // Card 200004 with key 1, then the same card dropped as alarms file 1; the
                    // test waits for exactly one attendance record.
                    terminal.Swipe("200004", 1);
                    office.Drop("alarms", "1", "200004");
                    var opened = Until(() => office.Records("resto_attendance"), a => a.Length == 1).Single();
                    // Same card with key 2; the closing is detected by the record's comment no
                    // longer being the opening text, within Until's ten seconds.
                    terminal.Swipe("200004", 2);
                    office.Drop("alarms", "2", "200004");
                    var closed = Until(() => office.Records("resto_attendance").Single(), a => (string)a["comment"] != "Opened with Biometric");

                    // Card 200004 belongs to the cook, so the opened shift is his.
                    Assert.Equal((Cook, "Opened with Biometric"), ((string)opened["employeeId"], (string)opened["comment"]));
                    Assert.Equal("Closeed with Biometric", (string)closed["comment"]);
                    // Closing must set dateTo later than the dateFrom set at opening.
                    Assert.True((DateTime)closed["dateTo"] > (DateTime)closed["dateFrom"]);
                    // The plug-in forgets the shift after the server has closed it.
                    Assert.Empty(Until(() => CachedShifts(office), shifts => shifts.Length == 0));
                    // A user whose only role is ACS gets his shift too.
                    terminal.Swipe("200002", 1);
                    // Each drop needs a new file name, so this is 3; card 200002 is the ACS
                    // user's, whose record is the second attendance.
                    office.Drop("alarms", "3", "200002");
                    Assert.Equal(Acs, (string)Until(() => office.Records("resto_attendance"), a => a.Length == 2).Last()["employeeId"]);
                }
            }
        }

        [Fact]
        public void FaceEnrolment_PushesTheEmployeeAndCardToTheOnlineTerminals_AndPostsTheEmployee()
        {
            using (var terminal = new Terminal())
            using (var office = new BackOffice(server: d =>
                   {
                       // The second controller gets a web port that FreePort has just released, on
                       // which nothing listens, so that terminal stays offline.
                       var offline = terminal.Controller(2, "Offline terminal", Hikvision);
                       offline["connection_properties"]["WebPort"] = FreePort();
                       d["controllers"] = new JArray(terminal.Controller(1, "Entrance", Hikvision), offline);
                   }))
            using (var host = office.Start("admin"))
            {
                // The grid's Face button for the ACS user, who has no employee on the server yet.
                var onTerminal = host.Run(port =>
                {
                    // The API client is built from the plug-in's loaded settings, just as the tab
                    // builds it.
                    var client = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                    var user = EntityManager.INSTANCE.GetAll<User>().Single(u => u.LoginName == "acs");
                    // Registers the ACS user with a face; the null first argument is passed as the
                    // tab's grid passes it in this job.
                    new EmployeeRegistrationService(client, 1).RegisterEmployeeWithFace(null, user);
                    return Users(port);
                }, terminal.Port.ToString());

                // The reachable terminal now holds employee 200002, named Igor Access, with local
                // UI right True and one card; the offline one cannot be searched.
                Assert.Equal("200002 Igor Access True 1", onTerminal);
                var posted = office.Records("acl/employee").Last();
                // The posted employee carries the ACS user's card and ext_id, with org, single
                // allowed unit and single allowed zone all 1.
                Assert.Equal(("200002", Acs, 1, 1, 1), ((string)posted["card"], (string)posted["ext_id"], (int)posted["org"], (int)posted["allowed_units"].Single(), (int)posted["allowed_zones"].Single()));
            }
        }

        [Fact]
        public void FaceDeletion_RemovesTheEmployeeFromTheTerminals_AndTheFaceAndTheEmployeeWithoutOtherBiometricsFromTheServer()
        {
            using (var terminal = new Terminal())
            using (var office = new BackOffice(server: d =>
                   {
                       d["controllers"] = new JArray(terminal.Controller(1, "Entrance", Hikvision));
                       // A face owned by the sample employee, id 1, is placed on the server so the
                       // deletion has a server face to remove.
                       d["acl/face"] = new JArray(new JObject { ["id"] = 1, ["face"] = "model", ["face_img"] = "image", ["owner"] = 1, ["is_deleted"] = false });
                   }))
            using (var host = office.Start("admin"))
            {
                var onTerminal = host.Run(port =>
                {
                    var client = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                    var user = EntityManager.INSTANCE.GetAll<User>().Single(u => u.LoginName == "cook");
                    var service = new EmployeeRegistrationService(client, 1);
                    // Registering first puts the cook on the terminal, so the search before
                    // deletion has him to show.
                    service.RegisterEmployeeWithFace(null, user);
                    var before = Users(port);
                    // The grid's ❌, answered yes.
                    service.DeleteEmployeeWithFace(null, user);
                    return before + " / " + Users(port);
                }, terminal.Port.ToString());

                // The cook appears with local UI right False before deletion. After it, the search
                // finds no users and Users returns an empty string, so nothing follows the slash.
                Assert.Equal("200004 Boris Cook False 1 / ", onTerminal);
                Assert.Empty(office.Records("acl/face"));
                // The employee had no other biometrics, so it is removed along with its face,
                // leaving no live employee.
                Assert.Empty(office.Records("acl/employee"));
            }
        }

        /// <summary>An employee record without a card (as the fingerprint enrolment makes for a user without one)
        /// has no face on the terminal and is passed over.</summary>
        [Fact]
        public void FacesFromTerminals_GoToTheServerForEmployeesWithoutOne()
        {
            using (var terminal = new Terminal())
            using (var office = new BackOffice(server: d =>
                   {
                       // Adds employee 2 with a null card and a random ext_id, which the face
                       // import must pass over.
                       d["controllers"] = new JArray(terminal.Controller(1, "Hall", Csmae1r));
                       ((JArray)d["acl/employee"]).Add(new JObject { ["id"] = 2, ["card"] = null, ["ext_id"] = Guid.NewGuid(), ["org"] = 1, ["is_deleted"] = false });
                   }))
            using (var host = office.Start("admin"))
            {
                var sent = host.Run(port =>
                {
                    var device = new Client("127.0.0.1", int.Parse(port), "admin", "admin");
                    // Puts employee 200004 and a three-byte face directly on the terminal, as if
                    // enrolled there.
                    device.PostEmployee(new EmployeeJson { UserInfo = new UserInfo { EmployeeNo = "200004", Name = "Boris Cook", UserType = "normal" } });
                    device.SendEmployeeFace(Convert.ToBase64String(new byte[] { 1, 2, 3 }), "{\"faceLibType\":\"blackFD\",\"FDID\":\"1\",\"FPID\":\"200004\"}");
                    var client = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                    // What the tab does when it fills its grid.
                    var loader = new ControllerDataLoader(client.GetOrgUnit().Single());
                    // Employee numbers found on the controllers, joined by spaces; here only
                    // 200004.
                    var cards = string.Join(" ", loader.GetEmployeesFromControllers());
                    var marked = new System.Threading.ManualResetEventSlim();
                    // The callback sets the event on its first call, and the wait gives up after
                    // ten seconds, returning False.
                    loader.SendFacesFromAllControllersToAcs((employee, hasFace) => marked.Set());
                    return cards + " " + marked.Wait(TimeSpan.FromSeconds(10));
                }, terminal.Port.ToString());

                Assert.Equal("200004 True", sent);
                var face = office.Records("acl/face").Single();
                // Owner 1 is the sample employee whose card is 200004, not employee 2 without a
                // card.
                Assert.Equal(1, (int)face["owner"]);
                // The server's face field is the Base64 SHA-256 hash of the image bytes, and
                // face_img is not the raw image in Base64.
                Assert.Equal(Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(new byte[] { 1, 2, 3 })), (string)face["face"]);
                Assert.NotEqual(Convert.ToBase64String(new byte[] { 1, 2, 3 }), (string)face["face_img"]);
            }
        }

        // The users on the terminal: employee number, name, local UI right and number of cards.
        private static string Users(string port)
        {
            // Searches from position 0 for at most 30 users, enough for the few these tests
            // create.
            var found = new Client("127.0.0.1", int.Parse(port), "admin", "admin").SearchEmployee(new SearchEmp
            {
                UserInfoSearchCond = new UserInfoSearchCond { SearchID = "1", SearchResultPosition = 0, MaxResults = 30 }
            });
            // A search with no UserInfo yields an empty list and so an empty string.
            return string.Join(", ", found.UserInfoSearch?.UserInfo?.Select(u => $"{u.EmployeeNo} {u.Name} {u.LocalUIRight} {u.NumOfCard}") ?? new string[0]);
        }
    }
}
