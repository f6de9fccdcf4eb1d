/*
 * Checks the plug-in as the back-office host starts it under a given login: which tabs each role
 * gets, what the settings tab loads from the server, and how registration and the tabs that need
 * it behave when the server is not registered. Each test starts a host from a class fixture shared
 * by that class's tests, drives it with Open, Click and Answer, and asserts on the rendered
 * controls, the dialogs the host recorded and the plug-in's log. The host is disposed when each
 * using block ends, so every test starts from a fresh host.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Biometric.Back.Tests
{
    /// <summary>
    /// The plug-in in the host stand-in, this POS server registered on the server stand-in.
    /// </summary>
    public class RegisteredBackPluginTests : IClassFixture<RegisteredServer>
    {
        /// <summary>
        /// Tab ids in the order the host lists them for a user with every tab; Assert.Equal
        /// compares order as well as content.
        /// </summary>
        private static readonly string[] AllTabs =
        {
            "BiometricCoreSettings", "BiometricPluginEmployees", "BiometricPluginEmployeesFaceNew", "BiometricPluginMods",
            "BiometricPluginDevices", "BiometricPluginMonitoring", "BiometricTimeControl"
        };

        private readonly RegisteredServer _office;

        public RegisteredBackPluginTests(RegisteredServer office)
        {
            _office = office;
        }

        /// <summary>
        /// admin and acs get all seven tabs; manager and cook get only the time-control tab.
        /// </summary>
        [Theory]
        [InlineData("admin", true)]
        [InlineData("acs", true)]
        [InlineData("manager", false)]
        [InlineData("cook", false)]
        public void Start_OffersTheTabsItsRoleRulesGive(string login, bool allTabs)
        {
            using (var host = _office.Start(login))
            {
                // Only the part of each tab string before its first ':' is compared; a tab string
                // without a colon would make IndexOf give -1 and Substring throw.
                Assert.Equal(allTabs ? AllTabs : new[] { "BiometricTimeControl" }, host.Tabs.Select(t => t.Substring(0, t.IndexOf(':'))));
            }
        }

        [Fact]
        public void Start_LoadsTheSettingsFromTheServer()
        {
            using (var host = _office.Start("admin"))
            {
                var settings = host.Open("BiometricCoreSettings");

                Assert.Contains("TextBox LoginBox: backoffice", settings);
                // Only the address up to the port is checked, since the expected text does not fix
                // a port.
                Assert.Contains("TextBox AttendanceToSendServerAddress: http://127.0.0.1:", settings);
                Assert.Contains($"Label ConnectedToServer: {BackOffice.Text("InBioServer")}  Test restaurant", settings);
            }
        }
    }

    /// <summary>
    /// The plug-in in the host stand-in, this POS server not registered on the server stand-in.
    /// </summary>
    public class UnregisteredBackPluginTests : IClassFixture<UnregisteredServer>
    {
        private readonly UnregisteredServer _office;

        public UnregisteredBackPluginTests(UnregisteredServer office)
        {
            _office = office;
        }

        [Fact]
        public void Registration_FailsBecauseTheLicenceTokenIsRefused()
        {
            var notRegistered = $"Label ServerNotRegistrdTitle: {BackOffice.Text("ServerNotReg")}";
            // The log is shared by the class's tests, so its length before this start marks where
            // this test's entries begin.
            var logStart = _office.PluginLog().Length;
            using (var host = _office.Start("admin"))
            {
                Assert.Contains(notRegistered, host.Open("BiometricCoreSettings"));
                // The answer is given before the click that opens the registration input box,
                // which then gets the login and password and is submitted.
                host.Answer("RegInputBox", new[] { "LoginIikoReg=admin", "PasswordBox=secret" }, "Submit");

                host.Click("BiometricCoreSettings", "NewServer");

                Assert.Contains($"MessageBoxForm: {BackOffice.Text("FailReg")}", host.Dialogs);
                Assert.Contains(notRegistered, host.Open("BiometricCoreSettings"));
            }
            // A refused registration leaves no organization record on the server.
            Assert.Null(_office.ServerData["org_auth/organization"]);
            var log = _office.PluginLog().Substring(logStart);
            // Only the slice from the first RegisterServer error after logStart is searched, so
            // the 403 must appear in or after that entry.
            Assert.Contains("(403) Forbidden", log.Substring(log.IndexOf("[RegLoader:RegisterServer] Error:")));
        }

        [Fact]
        public void TabsBehindTheRegistrationCheck_ShowTheServerIsNotRegistered()
        {
            // The two employee tabs hold WPF windows, which Mono cannot load.
            var tabs = new[] { "BiometricPluginMods", "BiometricPluginDevices", "BiometricPluginMonitoring", "BiometricTimeControl" };
            using (var host = _office.Start("admin"))
            {
                // Every tab opens with no controls, and each one shows its own not-registered box,
                // so the box count equals the number of tabs.
                Assert.All(tabs, tab => Assert.Equal("", host.Open(tab)));
                Assert.Equal(tabs.Length, host.Dialogs.Count(d => d == $"MessageBoxForm: {BackOffice.Text("ServerNotReg")}"));
            }
        }
    }
}
