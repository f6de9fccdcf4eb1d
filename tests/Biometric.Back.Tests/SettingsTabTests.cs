/*
 * Drives the settings tab through a started host: clicks with field values typed in first, answers
 * given ahead for the dialogs a click opens, then checks of the message boxes, server records and
 * host data that result. Tests that change server state build their own BackOffice, while the rest
 * share a registered fixture and only read from it. Messages turns the host's recorded dialogs
 * into the message-box texts in the order shown, and the private helpers read the saved plug-in
 * settings and count log entries.
 */
using System.IO;
using System.Linq;
using Biometric.Back.Registration;
using Newtonsoft.Json.Linq;
using Xunit;
using static Biometric.Back.Tests.BackOffice;

namespace Biometric.Back.Tests
{
    /// <summary>
    /// The settings tab's jobs in the host stand-in: the connection checks, saving, the chain dialog and
    /// the credentials dialog of a registration.
    /// </summary>
    public class SettingsTabTests : IClassFixture<RegisteredServer>
    {
        private const string Tab = "BiometricCoreSettings";
        private readonly RegisteredServer _office;

        public SettingsTabTests(RegisteredServer office)
        {
            _office = office;
        }

        [Fact]
        public void CheckBiometricServer_RefusesAWrongPasswordAndTakesTheRightOne()
        {
            using (var host = _office.Start("admin"))
            {
                host.Open(Tab);

                // The extra arguments set fields before the click, so the first check uses a wrong
                // password and the second the right one; the status label shows the latest
                // outcome.
                host.Click(Tab, "ACSServerConnectionButton", "PasBox=wrong");
                Assert.Contains($"Label AcsServerConnectionStatus: {Text("ConnectionStatusError")}", host.Open(Tab));
                host.Click(Tab, "ACSServerConnectionButton", "PasBox=secret");
                Assert.Contains($"Label AcsServerConnectionStatus: {Text("ConnectionStatusOk")}", host.Open(Tab));

                // Each check shows a box, in order: the refusal, then the success.
                Assert.Equal(new[] { Text("AcsAuthorizationError"), Text("AcsConnectionSuccessful") }, Messages(host));
            }
        }

        [Fact]
        public void CheckPosServer_RefusesAnAddressThatIsNoUrlAndAnAccountWithoutTheAdminsRole()
        {
            using (var host = _office.Start("admin"))
            {
                host.Open(Tab);

                // Fields carry over between clicks: an address that is no URL fails first, then a
                // valid address with the manager account is denied, then only UserName changes to
                // admin and succeeds.
                host.Click(Tab, "IikoServerConnectionButton", "AttendanceToSendServerAddress=127.0.0.1 port 80");
                host.Click(Tab, "IikoServerConnectionButton", $"AttendanceToSendServerAddress=http://127.0.0.1:{_office.Port}/", "UserName=manager");
                host.Click(Tab, "IikoServerConnectionButton", "UserName=admin");

                Assert.Equal(new[] { Text("IikoServerError"), Text("IikoPermissionDenied"), Text("IikoAuthorizationSuccessful") }, Messages(host));
                Assert.Contains($"Label IikoServerConnectionStatus: {Text("ConnectionStatusOk")}", host.Open(Tab));
            }
        }

        [Fact]
        public void Save_SendsTheSettingsToTheServerLogsTheChangeAndRestartsTheShiftLimit()
        {
            // A fresh BackOffice, since saving changes the server's settings, which the shared
            // fixture would otherwise carry into other tests.
            using (var office = new BackOffice())
            using (var host = office.Start("admin"))
            {
                host.Open(Tab);
                // Timer starts already in the log are counted first, so only starts caused by the
                // save are compared.
                var restarts = Count(office.PluginLog(), "[LimitAttendanceDurationService:Start] _timer");

                host.Click(Tab, "SubmitButton", "PasBox=wrong", "Threshold=70");
                // A save with the wrong password stores nothing, and Threshold stays 65.
                Assert.Equal(65, (int)Settings(office)["Threshold"]);
                host.Click(Tab, "SubmitButton", "PasBox=secret", "Threshold=70");

                Assert.Equal(new[] { Text("AcsAuthorizationError") }, Messages(host));
                Assert.Equal(70, (int)Settings(office)["Threshold"]);
                Assert.Contains("TextBox Threshold: 70", host.Open(Tab));
                // The monitoring tab lists the change with its old and new value.
                Assert.Contains("'Threshold' from '65' to '70'", host.Open("BiometricPluginMonitoring"));
                // Exactly one more timer start follows the successful save.
                Assert.Equal(restarts + 1, Count(office.PluginLog(), "[LimitAttendanceDurationService:Start] _timer"));
            }
        }

        [Fact]
        public void Chain_OfARegisteredServer_GivesTheChainsAccountAccessAndDropsThisServersAccountAndEmployees()
        {
            using (var office = new BackOffice())
            using (var host = office.Start("admin"))
            {
                host.Open(Tab);

                // A chain login of 'nobody' is refused, and no access record is made.
                host.Answer(nameof(ChainForRegServersInputBox), new[] { "Login=nobody", "Password=secret" }, "Submit");
                host.Click(Tab, "ConnectToChainButton");
                Assert.Empty(office.Records("org_auth/org_access"));
                host.Answer(nameof(ChainForRegServersInputBox), new[] { "Login=admin", "Password=secret", "IikoLogin=admin", "IikoPassword=secret" }, "Submit");
                host.Click(Tab, "ConnectToChainButton");

                // The refused first attempt shows the only box; the successful second shows none.
                Assert.Equal(new[] { Text("ErrorAddChainServer") }, Messages(host));
                var access = office.Records("org_auth/org_access").Single();
                // The access record ties user 3 to org 1.
                Assert.Equal((3, 1), ((int)access["user"], (int)access["org"]));
                // This server's own account 'backoffice' and all of its employees are dropped.
                Assert.DoesNotContain(office.Records("user"), u => (string)u["username"] == "backoffice");
                Assert.Empty(office.Records("acl/employee"));
            }
        }

        [Fact]
        public void Chain_OfAnUnregisteredServer_RegistersItAndIsRefusedAtTheLicenceToken()
        {
            using (var office = new BackOffice(registered: false))
            using (var host = office.Start("admin"))
            {
                host.Open(Tab);
                host.Answer(nameof(ChainForRegServersInputBox), new[] { "Login=chain", "Password=secret", "IikoLogin=admin", "IikoPassword=secret" }, "Submit");

                host.Click(Tab, "AddChain");

                Assert.Equal(new[] { Text("FailReg") }, Messages(host));
                // Records skips deleted records while ServerData keeps them: the organization was
                // created, then marked deleted when the token was refused.
                Assert.Empty(office.Records("org_auth/organization"));
                Assert.True((bool)office.ServerData["org_auth/organization"].Single()["is_deleted"]);
                // PluginSettings holds a JSON array as a string; its single entry's Value is JSON
                // again, with the chain login saved as LoginReg.
                var saved = JArray.Parse((string)office.HostData["PluginSettings"].Single()["RawValue"]).Single();
                Assert.Equal("chain", (string)JObject.Parse((string)saved["Value"])["LoginReg"]);
                Assert.Contains($"Label ServerNotRegistrdTitle: {Text("ServerNotReg")}", host.Open(Tab));
            }
        }

        [Fact]
        public void CredentialsDialogOfARegistration_SavesTheCredentialsToTheDesktop()
        {
            // A registration is refused at the licence token, so the dialog it ends with is opened as it would be.
            using (var host = _office.Start("admin"))
            {
                // SaveToFileButton is pressed with no fields changed.
                host.Answer(nameof(InfoLoginPassword), new string[0], "SaveToFileButton");

                // ShowDialog's result is turned into a string only so the lambda has a value to
                // return.
                host.Run(_ => new InfoLoginPassword("TestrestaurantBio", "Pa55word", "http://127.0.0.1:5080/").ShowDialog().ToString());

                Assert.Equal(new[] { Text("SavedToDesktop") }, Messages(host));
                // The file is named after the organization, 'Test restaurant', and each of its
                // lines ends in a bare \n.
                Assert.Equal("Login: TestrestaurantBio\nPassword: Pa55word\nServer: http://127.0.0.1:5080/\n",
                    File.ReadAllText(Path.Combine(_office.Folder, "desktop") + "\\Login-Test restaurant.txt"));
            }
        }

        /// <summary>The texts of the message boxes the plug-in showed.</summary>
        public static string[] Messages(global::BackOfficeHost.BackOfficeHost host) =>
            host.Dialogs.Where(d => d.StartsWith("MessageBoxForm: ")).Select(d => d.Substring("MessageBoxForm: ".Length)).ToArray();

        /// <summary>
        /// plugin_settings is a JSON string inside the single server record, so it is parsed before
        /// a field is read.
        /// </summary>
        private static JObject Settings(BackOffice office) =>
            JObject.Parse((string)office.Records("org_auth/server").Single()["plugin_settings"]);

        /// <summary>
        /// Counts non-overlapping occurrences by the characters removed: text 'abab' with part 'ab'
        /// loses 4 characters, and 4 / 2 = 2.
        /// </summary>
        private static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;
    }
}
