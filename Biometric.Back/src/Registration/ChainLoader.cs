/*
 * Stores, reads and acts on the chain registration data of the biometric plugin. SaveSettings
 * wraps a ChainData object as JSON inside a single "CoreSettings" text setting and sends it
 * through the front update service. GetCurrentConfig reads that setting back through the entity
 * manager, so both must agree on SettingId and that key. RegisteerServer uses the stored data to
 * create an organization, server, zone, org unit and user on the biometric API, and deletes the
 * organization again when user creation or a later step fails. AddInChain grants an existing user
 * access to the already registered organization and removes earlier records, or falls back to
 * RegisteerServer when no server is registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using Resto.Common;
using System.Windows.Forms;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using NLog;
using NLog.Fluent;
using TextBox = Resto.Common.Plugins.TextBox;

namespace Biometric.Back.Registration
{
    public static class ChainLoader
    {
        /// <summary>
        /// Identifiers sent with the saved plugin settings; SettingId is also the key
        /// GetCurrentConfig filters on, so changing it leaves earlier saved data unreachable.
        /// </summary>
        public static Guid AssemblyId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e30");
        public static Guid SettingId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e34");
        /// <summary>
        /// Read from application settings when the class is first used; a null or non-absolute URI
        /// string makes the type initializer throw.
        /// </summary>
        public static Uri ServerAddress = new Uri(Properties.Settings.Default.BiometricServerAddress);

        /// <summary>
        /// Source of the properties below, which use null-conditional access, so a null instance
        /// gives null or, for PortReg, 0.
        /// </summary>
        private static ChainData instance = new ChainData();

        public static string ServerAddressReg => instance?.ServerAddressReg;
        public static int PortReg => instance?.PortReg ?? 0;
        public static string OrgNameReg => instance?.OrgNameReg;
        public static string LoginIikoReg => instance?.LoginIikoReg;
        public static string PasIikoReg => instance?.PasIikoReg;
        public static string LoginReg => instance?.LoginReg;
        public static string PasReg => instance?.PasReg;
        public static string Company => instance?.Company;
        public static int IdCompany;
        public static bool Exit;

        /// <summary>
        /// Runs once before the first use of the class and sets Exit to false.
        /// </summary>
        static ChainLoader()
        {
            var attributes = typeof(System.Reflection.Assembly).Assembly;
            var guidAttribute = (System.Runtime.InteropServices.GuidAttribute)attributes.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)[0];

            Exit = false;
        }

        /// <summary>
        /// Сохранение данных регистрации в настройки плагина
        /// </summary>
        public static void SaveSettings(ChainData config)
        {
            try
            {
                // The whole ChainData is serialized to JSON and stored as the Value of one text
                // setting keyed "CoreSettings", which is the key GetCurrentConfig looks up.
                var settings = new List<Setting> { new TextBox
                {
                    LabelText = "CoreSettings",
                    Key = "CoreSettings",
                    IsReadonly = false,
                    Value = JsonConvert.SerializeObject(config)
                }};

                // The setting list is encoded again by the plugin settings service;
                // GetCurrentConfig reverses this with PluginSettingsService.Deserialize before it
                // parses the JSON.
                var value = PluginSettingsService.Serialize(settings);

                var setting = new PluginSettings(AssemblyId, SettingId, "BiometricConfig", value);

                // Wraps the single settings record in a call to the front update service; the call
                // is handed to AsyncCallHelper to run.
                IServiceMethodCall<object> call = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(setting) });

                AsyncCallHelper<object> callHelper = new AsyncCallHelper<object>();
                callHelper.Call(call);
            }
            catch (Exception e)
            {
                // The failure is shown to the user and then rethrown, so callers still receive the
                // exception.
                MessageBox.Show($"{e}", Properties.Resources.ProductName);
                throw;
            }
        }

        public static void AddInChain(string login, string pass)
        {
            // On a registered server, the named user must already exist on the biometric server
            // under the stored service credentials; otherwise a message is shown and nothing
            // changes.
            if (Helpers.Helper.IsServerRegistred())
            {
                var client = new BiometricApiClient(Settings.SettingsLoader.Instance.ServerAddress, Settings.SettingsLoader.Instance.Timeout, Settings.SettingsLoader.Instance.Login, Settings.SettingsLoader.Instance.Pas);
                var user = client.GetUserId(login);
                if (user == null)
                {
                    MessageBox.Show(Properties.Resources.ErrorAddChainServer, Properties.Resources.ProductName);
                    return;
                }

                // A second client signs in with the supplied login and password and fetches the
                // employees that account can see.
                var backClient = new BiometricApiClient(Settings.SettingsLoader.Instance.ServerAddress, Settings.SettingsLoader.Instance.Timeout, login, pass);
                var employees = backClient.GetEmployee(false);

                var organisations = client.GetOrganization();
                // Picks the organization whose ExtId equals the stored GuidOrg; if none matches,
                // no access is granted and nothing is deleted.
                var org = organisations.FirstOrDefault(o => o.ExtId == Settings.SettingsLoader.Instance.GuidOrg);


                // Employees visible to the stored credentials; the loop below searches them by
                // card.
                var employeesServ = client.GetEmployee(false);
                if (org != null)
                {
                    var access = new OrgAccess
                    {
                        AccessLevel = AccessLevel.Read,
                        Org = org.Id,
                        User = user.Id
                    };
                    // Grants the user read access to that organization; the deletions below run
                    // only when this call reports success.
                    var employeesAdd = client.TryPostOrgAccess(access);

                    if (employeesAdd)
                    {
                        // The user behind the stored settings login is deleted once the other user
                        // has access.
                        var user2 = client.GetUserId(Settings.SettingsLoader.Instance.Login);
                        client.TryDeleteUser(user2.Id);
                        // Each employee seen by the supplied account whose Card matches one of the
                        // stored account's employees is deleted through the stored client, one
                        // match per card. Example: supplied cards A and B, stored cards B and C,
                        // so only the stored employee with card B is deleted.
                        foreach (var employee in employees)
                        {
                            var findemployee = employeesServ.FirstOrDefault(x => x.Card == employee.Card);
                            if (findemployee != null)
                            {
                                client.TryDeleteEmployee(findemployee.Id);
                            }
                        }
                    }

                }
            }
            else
            {
                // No registered server yet, so a full registration runs and the login and password
                // are not used.
                RegisteerServer();
            }
        }

        /// <summary>
        /// Регистрация новой организации и сервера
        /// </summary>
        public static void RegisteerServer()
        {
            // Declared outside the try so the catch block can delete the organization created
            // before the failure; it stays 0 if creation never returned.
            var id = 0;
            try
            {
                var chainData = GetCurrentConfig();
                // Uses the ServerAddress field and a fixed timeout of 10000; the catch block
                // builds its client from SettingsLoader instead.
                var currentClient = new BiometricApiClient(ServerAddress, 10000, "<service-login>", "<service-password>");
                // ExtId ties the organization to this server's GUID; PluginType is 2 when
                // BiometricPlugin.ModuleId equals 21016318 and 1 otherwise.
                var organization = new Organization
                {
                    Title = chainData.OrgNameReg,
                    Parent = default(int?),
                    ExtId = Helpers.Helper.GetServerGuid(),
                    PluginType = (int)BiometricPlugin.ModuleId == 21016318 ? 2 : 1
                };
                NLogger.Log.Info("org: " + JsonConvert.SerializeObject(organization));
                var addResult = currentClient.PostOrganizationBody(organization);

                var server = new Server
                {
                    Addr = chainData.ServerAddressReg,
                    Port = chainData.PortReg,
                    Title = chainData.OrgNameReg,
                    Login = chainData.LoginIikoReg,
                    Passwd = chainData.PasIikoReg,
                    Org = addResult.Id
                };
                // Recorded right away so that a later failure rolls back this organization.
                id = addResult.Id;
                // Logs the server without Passwd by copying only the other fields into an
                // anonymous object.
                NLogger.Log.Info("server: " + JsonConvert.SerializeObject(new { server.Addr, server.Port, server.Title, server.Login, server.Org }));

                var addServer = currentClient.TryPostServer(server);

                var zone = new Zone
                {
                    Title = chainData.OrgNameReg,
                    Org = addResult.Id
                };
                NLogger.Log.Info("zone: " + JsonConvert.SerializeObject(zone));
                var zoneResult = currentClient.TryPostZone(zone);

                // Requests a token for the registered address and port; result.Token authorizes
                // the user creation below, and a null result makes that read throw and triggers
                // the rollback.
                var license = new TokenLicense()
                {
                    Address = chainData.ServerAddressReg,
                    Port = chainData.PortReg,
                    Codes = new[] { Convert.ToString(36029602) }
                };
                NLogger.Log.Info("token by license: " + JsonConvert.SerializeObject(license));
                var result = currentClient.TokenByLicense(license);

                NLogger.Log.Info("Token for License received");
                var createUser = new CreateUser()
                {
                    UserName = chainData.LoginReg,
                    Password = chainData.PasReg,
                };

                // The org unit reuses the server GUID as its ExtKey; a value that is not a valid
                // GUID string throws here and triggers the rollback.
                var admin = new OrgUnit
                {
                    ExtKey = new Guid(Helpers.Helper.GetServerGuid()),
                    Org = addResult.Id,
                    Title = chainData.OrgNameReg,
                };
                NLogger.Log.Info("org_unit: " + JsonConvert.SerializeObject(admin));
                var admitAuth = currentClient.TryPostOrgUnit(admin);
                NLogger.Log.Info("user: " + createUser.UserName);
                var addUser = currentClient.PostСreateUser(createUser, result.Token);
                // A null result is taken as success; any non-null result is reported as an error
                // and the new organization is deleted.
                if (addUser == null)
                {
                    // Signs in as the newly created user to find its id and give it read access to
                    // the new organization.
                    var userClient = new BiometricApiClient(Settings.SettingsLoader.Instance.ServerAddress, Settings.SettingsLoader.Instance.Timeout, chainData.LoginReg, chainData.PasReg);

                    var user = userClient.GetUserId(chainData.LoginReg);
                    var access = new OrgAccess
                    {
                        AccessLevel = AccessLevel.Read,
                        Org = addResult.Id,
                        User = user.Id
                    };
                    NLogger.Log.Info("org_access: " + JsonConvert.SerializeObject(access));
                    userClient.TryPostOrgAccess(access);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.ErrorAddChainServer ?? "", Properties.Resources.ProductName);
                    NLogger.Log.Info($"trying to delete organization: {addResult.Id}");
                    currentClient.TryDeleteOrganization(addResult.Id);
                }
            }
            catch (Exception e)
            {
                // An exception in any step above is logged and reported, and the organization with
                // the recorded id is deleted.
                NLogger.Log.Info("Произошла ошибка при регистрации" + e);
                MessageBox.Show(Properties.Resources.FailReg ?? "", Properties.Resources.ProductName);
                var currentClient = new BiometricApiClient(Settings.SettingsLoader.Instance.ServerAddress, Settings.SettingsLoader.Instance.Timeout, "<service-login>", "<service-password>");
                currentClient.TryDeleteOrganization(id);
            }
        }

        /// <summary>
        /// Получение данных регистрации биометрического чейна
        /// </summary>
        public static ChainData GetCurrentConfig()
        {

            // Picks the first plugin settings record whose PluginKey equals SettingId, as written
            // by SaveSettings; null is returned when none exists.
            var settingsRes = EntityManager.INSTANCE.GetAll<PluginSettings>();
            var settings = settingsRes.FirstOrDefault(s => s.PluginKey == SettingId);

            if (settings == null)
            {
                return null;
            }

            var settingList = PluginSettingsService.Deserialize(settings.RawValue);

            var setting = settingList.FirstOrDefault(s => s.Key == "CoreSettings");
            // A missing "CoreSettings" entry, or one that is not a TextBox, makes this cast null,
            // and reading Value throws before the try below.
            var value = (setting as TextBox).Value;
            ChainData data = null;
            try
            {
                // The first attempt parses plain JSON. On a JsonException the value is treated as
                // a quoted, escaped string: the outer characters are cut and every backslash
                // removed. Example: "{\"PortReg\":1}" becomes {"PortReg":1} and then parses.
                try
                {
                    data = JsonConvert.DeserializeObject<ChainData>(value);
                }
                catch (JsonException)
                {
                    value = value.Substring(1, value.Length - 2)
                        .Replace(@"\", "");
                    data = JsonConvert.DeserializeObject<ChainData>(value);
                    MessageBox.Show("Settings rewritten", Properties.Resources.ProductName);
                }
            }
            catch (Exception e)
            {
                // If both attempts fail, the user is asked to enter the settings again and null is
                // returned.
                MessageBox.Show($"Could not convert settings data\nTry to enter settings again", Properties.Resources.ProductName);
                NLogger.Log.Info($"Could not Deserialize SettingsData: {e}");
            }


            return data;
        }
    }
}
