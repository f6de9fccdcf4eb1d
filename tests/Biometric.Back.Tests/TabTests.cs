using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Biometric.Back.Tests.BackOffice;

namespace Biometric.Back.Tests
{
    /// <summary>
    /// The role modes and monitoring tabs in the host stand-in, and what the plug-in's start tells the server.
    /// </summary>
    public class TabTests : IClassFixture<RegisteredServer>
    {
        private readonly RegisteredServer _office;

        public TabTests(RegisteredServer office)
        {
            _office = office;
        }

        [Fact]
        public void RoleModes_CreateAModeOnTheServerForEachPosRoleWithoutOne()
        {
            // Under Mono the grid stops after its first row: Mono's combo box cells take no items from a
            // data source without a value member, so the modes cannot be shown, nor saved.
            using (var host = _office.Start("admin"))
            {
                host.Open("BiometricPluginMods");

                Assert.Equal(new[] { ("5b0a7e30-0000-4000-8000-0000000000b3", true, 12), ("5b0a7e30-0000-4000-8000-0000000000b1", false, 0), ("5b0a7e30-0000-4000-8000-0000000000b2", false, 0) },
                    _office.Records("acl/role").Select(r => ((string)r["ext_id"], (bool)r["limit_attendance_duration"], (int)r["max_attendance_duration"])));
                Assert.All(_office.Records("acl/role"), r => Assert.Equal((1, 1), ((int)r["mode"], (int)r["org"])));
            }
        }

        [Fact]
        public void Monitoring_ShowsTheOrganisationLoginAndChain_LicencesTheServerRefusesToCount_AndTheirUpdateIsRefused()
        {
            using (var host = _office.Start("admin"))
            {
                var monitoring = host.Open("BiometricPluginMonitoring");
                host.Click("BiometricPluginMonitoring", Text("UpdateLicenses"));

                Assert.Contains($"Label : {Text("OrgName")} Test restaurant", monitoring);
                Assert.Contains($"Label : {Text("OrgNumber")} 1", monitoring);
                // licence/info refuses: the licence rows stay empty, and registration and connection show the error
                Assert.Contains($"| {Text("Registration")} | Error |", monitoring);
                Assert.Contains($"| {Text("LicenseFront")} |  |", monitoring);
                Assert.Contains($"| {Text("Server\u0421onnection")} | Error |", monitoring);
                Assert.Contains($"| {Text("IikoLoginRegistation")} | admin |", monitoring);
                Assert.Contains($"| {Text("ChainNumber")} | 1 |", monitoring);
                Assert.Equal(new[] { Text("LicensesCountNotUpdated") }, SettingsTabTests.Messages(host));
            }
        }

        [Fact]
        public void Start_SetsTheOrganisationsPluginTypeToThisEditions()
        {
            var bar = new JObject { ["Id"] = "5b0a7e30-0000-4000-8000-000000000003", ["Name"] = "Test restaurant 2", ["NameLocal"] = "Test restaurant 2" };
            using (var office = new BackOffice(server: d => d["org_auth/organization"][0]["plugin_type"] = 2, host: d =>
                   {
                       ((JArray)d["Departments"]).Add(bar);
                       var cook = d["Users"].Single(u => (string)u["LoginName"] == "cook");
                       cook["MainRole"] = null;
                       cook["ResponsibilityDepartments"] = new JArray(bar);
                       cook["ResponsibilityDepartmentsText"] = "Test restaurant 2";
                   }))
            {
                // also for a login that matches no POS user
                using (office.Start("nobody"))
                    Assert.Equal(1, (int)office.Records("org_auth/organization").Single()["plugin_type"]);
                // A user without a main role gets time control, and of the departments only those he answers for.
                using (var host = office.Start("cook"))
                {
                    Assert.Equal(new[] { "BiometricTimeControl" }, host.Tabs.Select(t => t.Substring(0, t.IndexOf(':'))));
                    Assert.Equal((string)bar["Id"], host.Run(_ => string.Join(",", BiometricPlugin.UserDepartments)));
                }
            }
        }
    }
}
