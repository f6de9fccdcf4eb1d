/*
 * Static helpers shared by the plugin. They read the local server's identity (name, Guid, CRM id,
 * URL) from the iiko company setup, build login and password values, create employees and units on
 * the biometric server, and check registration, connectivity and licences. Most methods build
 * their own BiometricApiClient from SettingsLoader. SendEmployee and IsServerRegistred instead
 * store theirs in the static _apiClient, which CheckServerHasLicense reads, so one of them must
 * have run first. Organizations are matched by ExtId against GetServerGuid, which picks the
 * corporation for a chain and the department otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Settings;
using Newtonsoft.Json;

namespace Biometric.Back.Helpers
{
    public class Helper
    {
        /// <summary>
        /// Shared between calls: written by SendEmployee and IsServerRegistred, read by
        /// CheckServerHasLicense.
        /// </summary>
        private static BiometricApiClient _apiClient;

        /// <summary>
        /// Обновление номера карты у iiko-сотрудника
        /// </summary>
        public static void NewCardNumber(Resto.Data.User user)
        {
            byte[] buffer = new byte[4];

            // Four random bytes become an Int32 made non-negative. For example, bytes 01 00 00 00
            // read little-endian give 1, so the card is "1". Math.Abs throws OverflowException for
            // int.MinValue.
            new Random().NextBytes(buffer);
            var result = Math.Abs(BitConverter.ToInt32(buffer, 0));
            user.AuthCard = new Resto.Data.Card(result.ToString());
            // The user is first saved through the users service. The entity manager then persists
            // the locally changed entities.
            var updateUserResponse = Resto.Data.ServiceClientFactory.UsersService.UpdateUser(new Resto.Framework.Data.ByValue<Resto.Data.User>(user));
            new Resto.UI.Common.AsyncCallHelper<Resto.Data.UserWithValidationInfo>().Call(updateUserResponse);
            Resto.Framework.Data.EntityManager.INSTANCE.SaveEntities();
        }

        /// <summary>
        /// Отдает информацию по сотруднику
        /// </summary>
        public static void SendEmployee(string card, Guid guidOrganization, Guid extId)
        {
            try
            {
                _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                List<Organization> organizations = _apiClient.GetOrganization();
                List<Zone> zones = _apiClient.GetZone();

                // Only the organization whose ExtId equals the configured GuidOrg is handled.
                // Within it, every zone belonging to that organization is visited.
                foreach (var org in organizations)
                {
                    if (SettingsLoader.Instance.GuidOrg == org.ExtId)
                    {
                        foreach (var zone in zones)
                        {
                            if (org.Id == zone.Org)
                            {
                                // Employees and units are re-read on each matching zone. An
                                // employee posted on one pass is therefore found by card on the
                                // next pass if the server already lists it, and nothing more is
                                // posted.
                                List<Employee> employees = _apiClient.GetEmployee(false);
                                Employee employee = employees.FirstOrDefault(ch => ch.Card == card.ToString());
                                List<OrgUnit> ut = _apiClient.GetOrgUnit();
                                OrgUnit unit = ut.FirstOrDefault(x => x.Org == org.Id);
                                // An employee already holding this card is left unchanged; only a
                                // missing card leads to a post.
                                if (employee == null)
                                {
                                    // With an existing unit of the organization, the new employee
                                    // gets that unit and the current zone.
                                    if (unit != null)
                                    {
                                        List<int> zones1 = new List<int>
                                        {
                                            zone.Id
                                        };
                                        List<int> units = new List<int>
                                        {
                                            unit.Id
                                        };
                                        Employee employee1 = new Employee
                                        {
                                            Card = card,
                                            ExtId = extId,
                                            DefaultUnitId = guidOrganization,
                                            Org = org.Id,
                                            AllowedUnits = units,
                                            AllowedZones = zones1
                                        };
                                        _apiClient.TryPostEmployee(employee1);
                                        NLogger.Log.Info("Send employee " + employee1.Card);
                                    }
                                    else
                                    {
                                        List<int> zones1 = new List<int>
                                        {
                                            zone.Id
                                        };
                                        // When the organization has no unit, the employee is
                                        // posted with the fixed unit id shown. A unit keyed by
                                        // this server's Guid and titled after the organization is
                                        // then created.
                                        List<int> units = new List<int>
                                        {
                                            20
                                        };
                                        Employee employee1 = new Employee
                                        {
                                            Card = card,
                                            ExtId = extId,
                                            DefaultUnitId = guidOrganization,
                                            Org = org.Id,
                                            AllowedUnits = units,
                                            AllowedZones = zones1
                                        };
                                        _apiClient.TryPostEmployee(employee1);
                                        NLogger.Log.Info("Send employee " + employee1.Card);
                                        //создаем подразделение
                                        OrgUnit orgUnit = new OrgUnit
                                        {
                                            ExtKey = new Guid(GetServerGuid()),
                                            Org = org.Id,
                                            Title = org.Title
                                        };
                                        _apiClient.TryPostOrgUnit(orgUnit);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                NLogger.Log.Error($"{err}");
            }
        }

        /// <summary>
        /// Получение адреса сервера в iiko
        /// </summary>
        public static string GetIikoServerAddress()
        {
            try
            {
                var iikoServerAddress = Resto.Data.ServerSession.CurrentSession.ServerUrl;
                // Returns the session URL without its last five characters. A URL shorter than
                // five characters, or a missing session, throws and yields null.
                return iikoServerAddress.Remove(iikoServerAddress.ToString().Length - 5);
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Генерация логина для биометрического сервера
        /// </summary>
        public static string CreateLogin()
        {
            try
            {
                var corporationEntity = GetServerName();
                // \W removes every non-word character. For example, "My Cafe-1" becomes "MyCafe1",
                // and the method returns "MyCafe1Bio".
                var rgx = new Regex(@"\W");
                var validName = rgx.Replace(corporationEntity, "");
                return validName + "Bio";
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Создание пароля для регистрации на биометрическом сервере
        /// </summary>
        public static string CreatePassword()
        {
            string sCorrect = "";
            using (var rnd = RandomNumberGenerator.Create())
            {
                var buffer = new byte[1];
                // Each random byte maps into the character codes 33 to 124, and only letters and
                // digits are kept until ten are collected. For example, byte 200 gives 33 + 200 %
                // 92 = 49, which is '1' and is kept, while byte 0 gives '!', which is dropped.
                while (sCorrect.Length < 10)
                {
                    rnd.GetBytes(buffer);
                    var ch = (char)(33 + buffer[0] % 92);
                    if (char.IsLetterOrDigit(ch)) sCorrect += ch;
                }
            }
            return sCorrect;
        }

        /// <summary>
        /// Получение количества зарегистрированных ресторанов на биометрическом сервере
        /// </summary>
        public static int GetOrganizationsCount()
        {
            // Unlike most helpers here this has no try block, so client and network errors reach
            // the caller.
            var api = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
            return api.GetOrganization().Count;
        }

        /// <summary>
        /// Получение информации об организации
        /// </summary>
        public static Organization GetOrgInfo()
        {
            try
            {
                var api = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, "<login>", "<password>");
                var orgs = api.GetOrganization();
                var guid = GetServerGuid();
                // Returns null when no organization's ExtId equals this server's Guid or when the
                // request fails.
                var org = orgs.FirstOrDefault(o => o.ExtId == guid);
                return org;
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[Helper:GetOrgInfo] Error: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Получение информации о сервере
        /// </summary>
        public static Server GetServerInfo(string login, string pass)
        {
            try
            {
                var api = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, login, pass);
                var pan = api.GetServer();
                // Takes the first server the account can see; an empty list or any error gives
                // null.
                var cur = pan.FirstOrDefault();
                return cur;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Получение имени сервера в iiko
        /// </summary>
        public static string GetServerName()
        {
            // A chain reports the corporation's values, a single installation its department's.
            // GetServerGuid and GetCrmId use the same choice.
            if (Resto.Common.CompanySetup.IsChain)
            {
                return Resto.Common.CompanySetup.Corporation.NameLocal;
            }
            return Resto.Common.CompanySetup.INSTANCE.Department.NameLocal;
        }

        /// <summary>
        /// Получение Guid сервера в iiko
        /// </summary>
        public static string GetServerGuid()
        {
            if (Resto.Common.CompanySetup.IsChain)
            {
                return Resto.Common.CompanySetup.Corporation.Id.ToString();
            }
            return Resto.Common.CompanySetup.INSTANCE.Department.Id.ToString();
        }

        /// <summary>
        /// Получение CRM Id сервера
        /// </summary>
        public static string GetCrmId()
        {
            if (Resto.Common.CompanySetup.IsChain)
            {
                return Resto.Common.CompanySetup.Corporation.CrmId.ToString();
            }
            return Resto.Common.CompanySetup.INSTANCE.Department.CrmId.ToString();
        }

        /// <summary>
        /// Проверка сервера на зарегистрированность в базе АСУ
        /// </summary>
        public static bool IsServerRegistred()
        {
            try
            {
                var iikoServerAddress = GetIikoServerAddress();
                // Stored in the shared _apiClient, so a successful call here also prepares
                // CheckServerHasLicense.
                _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, "<login>", "<password>");
                var guid = GetServerGuid();
                var org = _apiClient.GetOrganization().FirstOrDefault(o => o.ExtId != null && o.ExtId == guid);
                if (org == null)
                {
                    NLogger.Log.Warn($"[Helper:IsServerRegistred] Failed to load org with external id {guid}");
                    return false;
                }
                var server = _apiClient.GetServer().FirstOrDefault(s => s.Org == org.Id);

                if (server == null)
                {
                    NLogger.Log.Warn($"[Helper:IsServerRegistred] Failed to load server with organization id {org.Id}");
                    return false;
                }

                // The check fails only when the local URL contains neither the registered address
                // nor the registered port as text. So a local URL containing the registered host
                // passes even with a different port. A null local URL throws and ends in the
                // catch, giving false.
                if (!iikoServerAddress.Contains(server.Addr) && !iikoServerAddress.Contains(server.Port.ToString()))
                {
                    NLogger.Log.Warn(
                        $"[Helper:IsServerRegistred] Server address from iiko {iikoServerAddress} doesn`t match with server address from acs {server.Addr}:{server.Port}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[Helper:IsServerRegistred] Error: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Проверка правильности ASRC
        /// </summary>
        public static bool CheckServerIiko(string url)
        {
            try
            {
                // Accepts an http or https scheme, host segments, a colon, digits and a final
                // slash at the very end. A URL without a port or without the trailing slash does
                // not match. A null url throws inside IsMatch and yields false.
                var valid = Regex.IsMatch(url, @"^http(s)?://([\w-]+.)+[\w-]+(/[\w- ./?%&=])?:+[0-9]+?/$");
                return valid;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static HttpStatusCode GetServerConnectionStatus(string login, string password)
        {
            HttpStatusCode hr;
            try
            {
                NLogger.Log.Info("Trying GetServerConnectionStatus");
                // ServerAddress is concatenated as is, so it must already end with a slash for the
                // token path to be correct.
                var request = (HttpWebRequest)WebRequest.Create(new Uri($"{SettingsLoader.Instance.ServerAddress}token/"));
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = 20000;
                var data = JsonConvert.SerializeObject(new
                {
                    username = login,
                    password
                });
                var byteData = Encoding.UTF8.GetBytes(data);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(byteData, 0, byteData.Length);
                }
                NLogger.Log.Info("==============REQUEST INFO:=============");
                NLogger.Log.Info($"URL: {request.RequestUri}");
                NLogger.Log.Info($"Method: {request.Method}");
                NLogger.Log.Info($"Timeout: {request.Timeout}");
                NLogger.Log.Info($"ContentType: {request.ContentType}");
                NLogger.Log.Info("========================================");
                // A non-success status surfaces as a WebException, handled below. Only success
                // codes reach this assignment.
                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new System.IO.StreamReader(response.GetResponseStream()).ReadToEnd();
                NLogger.Log.Info("==============RESPONSE INFO:=============");
                NLogger.Log.Info($"StatusCode: {response.StatusCode}");
                NLogger.Log.Info($"ResponseBody length: {responseString.Length}");
                NLogger.Log.Info("========================================");
                hr = response.StatusCode;
            }
            catch (WebException ex)
            {
                NLogger.Log.Error("GetServerConnectionStatus failed\n" + ex.Message);
                var response = (HttpWebResponse)ex.Response;
                // A status sent by the server is returned as is. When no response exists at all,
                // for example on a timeout or a refused connection, NotFound is reported.
                // Exceptions other than WebException are not caught.
                hr = response != null ? response.StatusCode : HttpStatusCode.NotFound;
            }
            return hr;
        }

        /// <summary>
        /// Проверка сервера на наличие лицензии на данную окраину
        /// </summary>
        public static bool CheckServerHasLicense(BiometricType biometricType)
        {
            if (GetOrgInfo().PluginType == 2)//бесплатная для клиента
            {
                return true;
            }
            // Reads licences through the shared _apiClient, so IsServerRegistred or SendEmployee
            // must have set it earlier.
            var devLic = _apiClient.GetDeviceLicense();
            // Face checks use the first module id and every other biometric type uses the second;
            // the code compares them as strings.
            var moduleId = (biometricType == BiometricType.Face ? 36029701 : 36050118).ToString();
            // True when any licence for this organization and module has a positive Total.
            // GetOrgInfo is requested again for each licence examined.
            return devLic.Any(license => license.OrganizationId == GetOrgInfo().Id && license.ModuleId == moduleId && license.Total > 0);
        }
    }
}
