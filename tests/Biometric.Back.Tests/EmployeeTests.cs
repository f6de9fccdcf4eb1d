/*
 * Runs the fingerprint employee jobs inside the running host. Each test builds a BackOffice with
 * its own server and host data, starts the host as admin, runs the plug-in's code through
 * host.Run, and then reads the server's JSON file through Records, which keeps only records not
 * marked deleted. Enrolment works on the manager, whose POS card is removed first. Transfer points
 * the old-settings loader first at an address that does not answer and then at the office's own
 * old/ routes. The card refresh changes the cook's card only on the host side, so the plug-in must
 * carry it to the server.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Biometric.Back.OldSettings;
using Biometric.Back.Registration;
using Biometric.Back.Settings;
using libzkfpcsharp;
using Newtonsoft.Json.Linq;
using Resto.Data;
using Resto.Framework.Data;
using Xunit;
using static Biometric.Back.Tests.BackOffice;
using static Biometric.Back.Tests.ShiftTests;

namespace Biometric.Back.Tests
{
    /// <summary>
    /// The employees-by-fingerprint tab's jobs. The tab does not open under Mono (its rows are NewEmployee,
    /// which holds the WPF enrolment window), so what it runs is run in the plug-in as the host started it.
    /// </summary>
    public class EmployeeTests
    {
        [Fact]
        public void Enrolment_MakesACardForAUserWithoutOne_DropsTheEmployeeOfTheOldCard_AndPostsTheEmployeeAndFingerprint()
        {
            // The server gets a second employee for the manager with card 300003, while the host's
            // manager loses his AuthCard. The card made next therefore differs from 300003, and
            // that record must be dropped; the sample's employee keeps id 1, and the assertions
            // expect the posted one to get id 3.
            using (var office = new BackOffice(
                       server: d => ((JArray)d["acl/employee"]).Add(new JObject { ["id"] = 2, ["card"] = "300003", ["ext_id"] = Manager, ["org"] = 1, ["is_deleted"] = false }),
                       host: d => ((JObject)d["Users"].Single(u => (string)u["LoginName"] == "manager")).Remove("AuthCard")))
            {
                // The office pointed the configuration's scans entry at this folder, and a blank
                // 30 by 40 image is placed there before the host starts, for the fingerprint
                // acquisition below.
                Directory.CreateDirectory(Path.Combine(office.Folder, "scans"));
                new Bitmap(30, 40).Save(Path.Combine(office.Folder, "scans", "1.png"));
                using (var host = office.Start("admin"))
                {
                    // What the grid's FP button and then the enrolment window (WPF) run, once a finger is scanned.
                    var card = host.Run(_ =>
                    {
                        // The manager has no card at this point, so NewCardNumber must give him
                        // one before AuthCard.Slip is read below.
                        var user = EntityManager.INSTANCE.GetAll<User>().Single(u => u.LoginName == "manager");
                        Helper.NewCardNumber(user);
                        var client = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                        // Every server employee of this user whose card is not the new one is
                        // deleted; here that is the id 2 record with card 300003, which is why the
                        // live ids end as 1 and 3.
                        foreach (var old in client.GetEmployee(false).Where(e => e.ExtId == user.Id && e.Card != user.AuthCard.Slip))
                            client.TryDeleteEmployee(old.Id);
                        // Posts the employee for the new card; the assertions expect its org,
                        // single allowed unit and single allowed zone all to be 1.
                        Helper.SendEmployee(user.AuthCard.Slip, Guid.Empty, user.Id);
                        zkfp2.Init();
                        var image = new byte[300 * 400];
                        var template = new byte[2048];
                        var size = template.Length;
                        // size goes in as the template buffer's length, 2048, and comes back as
                        // the number of bytes filled, which BlobToBase64 then encodes.
                        zkfp2.AcquireFingerprint(zkfp2.OpenDevice(0), image, template, ref size);
                        // After the deletion only the new employee belongs to this user, so
                        // exactly one fingerprint, number 2, is posted, owned by id 3.
                        foreach (var employee in client.GetEmployee(false).Where(e => e.ExtId == user.Id))
                            client.TryPostFingerprint(new FingerprintModel { Number = 2, Fingerprint = zkfp2.BlobToBase64(template, size), Owner = employee.Id });
                        return user.AuthCard.Slip;
                    });

                    // The new card was also saved on the POS side: the host's manager now carries
                    // the same slip the job returned.
                    Assert.Equal(card, (string)office.HostData["Users"].Single(u => (string)u["LoginName"] == "manager")["AuthCard"]["Slip"]);
                    var posted = office.Records("acl/employee").Last();
                    Assert.Equal((3, card, Manager, 1, 1, 1), ((int)posted["id"], (string)posted["card"], (string)posted["ext_id"], (int)posted["org"],
                        (int)posted["allowed_units"].Single(), (int)posted["allowed_zones"].Single()));
                    Assert.Equal(new[] { 1, 3 }, office.Records("acl/employee").Select(e => (int)e["id"]));
                    var finger = office.Records("acl/fingerprint").Single();
                    Assert.Equal((3, 2), ((int)finger["owner"], (int)finger["number"]));
                }
            }
        }

        [Fact]
        public void Transfer_RefusesAnOldServerThatDoesNotAnswer_ThenMovesItsEmployeesAndFingerprints()
        {
            // Adds an old-server login old/123, one old employee for the manager with card 300003,
            // and two old fingerprints.
            using (var office = new BackOffice(server: d =>
                   {
                       ((JArray)d["user"]).Add(new JObject { ["id"] = 9, ["username"] = "old", ["password"] = "123", ["is_deleted"] = false });
                       d["old/employees"] = new JArray(new JObject { ["id"] = 1, ["employeeId"] = Manager, ["card"] = "300003", ["pin"] = 0, ["is_deleted"] = false });
                       // The first fingerprint's employee is not on the old server: it is passed over, and the next keeps its own owner.
                       d["old/fingerprints"] = new JArray(new JObject { ["id"] = 2, ["number"] = 5, ["fingerprint"] = "VU5L", ["employeeId"] = Guid.Empty.ToString(), ["is_deleted"] = false },
                           new JObject { ["id"] = 1, ["number"] = 3, ["fingerprint"] = "T0xE", ["employeeId"] = Manager, ["is_deleted"] = false });
                   }))
            using (var host = office.Start("admin"))
            {
                // The tab's Transfer button.
                host.Answer(nameof(OldConfigInputBox), new[] { "Server=http://127.0.0.1:1/old/", "Number=1" }, "Submit");
                // ChangeExternally is what the Transfer button triggers. Nothing answers on port
                // 1, so nothing is moved and the sample's single employee remains.
                host.Run(_ => { OldSettingsLoader.ChangeExternally(null, EventArgs.Empty); return null; });
                Assert.Single(office.Records("acl/employee"));
                // The second answer points the transfer at the office's own server, which serves
                // the old/ records set up above.
                host.Answer(nameof(OldConfigInputBox), new[] { $"Server=http://127.0.0.1:{office.Port}/old/", "Number=1" }, "Submit");
                host.Run(_ => { OldSettingsLoader.ChangeExternally(null, EventArgs.Empty); return null; });

                // Over both attempts exactly one message is shown, the resource text ErrorSend.
                Assert.Equal(new[] { Text("ErrorSend") }, SettingsTabTests.Messages(host));
                var moved = office.Records("acl/employee").Single(e => (string)e["card"] == "300003");
                Assert.Equal((Manager, 1), ((string)moved["ext_id"], (int)moved["org"]));
                var finger = office.Records("acl/fingerprint").Single();
                // The fingerprint keeps number 3 and data T0xE from the old id 1 record, but its
                // owner is the new employee's id.
                Assert.Equal(((int)moved["id"], 3, "T0xE"), ((int)finger["owner"], (int)finger["number"], (string)finger["fingerprint"]));
                // The chain's registration data, saved after, leave the transfer's alone.
                Assert.Equal($"http://127.0.0.1:{office.Port}/old/", host.Run(_ =>
                {
                    // Saving the chain's registration after the transfer must leave NameServerBD
                    // at the address the transfer used.
                    ChainLoader.SaveSettings(new ChainData { LoginReg = "chain" });
                    return OldSettingsLoader.GetCurrentConfig().NameServerBD;
                }));
            }
        }

        [Fact]
        public void CardRefresh_PutsTheCardsChangedOnThePosOnTheirEmployees()
        {
            // Only the host's cook changes card, to 200099, so the server still holds the old card
            // until the plug-in refreshes it.
            using (var office = new BackOffice(host: d => d["Users"].Single(u => (string)u["LoginName"] == "cook")["AuthCard"]["Slip"] = "200099"))
            using (var host = office.Start("admin"))
            {
                // It starts when either employee tab first loads the server's employees.
                host.Run(_ => typeof(Helper).Assembly.GetType("Biometric.Back.Employees.EmployeeDataLoader").GetProperty("Instance").GetValue(null).ToString());

                // Polls for up to ten seconds until the server's one live employee carries 200099;
                // Single also requires that no second employee is posted for the new card.
                Assert.Equal("200099", (string)Until(() => office.Records("acl/employee").Single(), e => (string)e["card"] == "200099")["card"]);
            }
        }
    }
}
