/*
 * Registers this server with the biometric service and rolls back on failure. One API client first
 * gets a token by license, then creates a biometric user with that token. The same client then
 * creates an organization and a server record for the iiko address. The new user's credentials are
 * saved as settings and reloaded, and a zone, an org unit and an access entry for the user are
 * added. Any exception is logged and shown, the user and organization created so far are deleted,
 * and the method returns false.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Biometric.Back.Settings;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Biometric.Back.Registration
{
	public static class RegLoader
	{
		public static Guid AssemblyId;
		public static Guid SettingId;

		/// <summary>
		/// Sets both ids the first time the class is used.
		/// </summary>
		static RegLoader()
		{
			AssemblyId = Guid.Parse("47bb7fbc-a521-48e0-8bab-c0fde49d1e30");
			SettingId = Guid.Parse("47bb7fbc-a521-48e0-8bab-c0fde49d1e33");
			Assembly assembly = typeof(Assembly).Assembly;
			GuidAttribute guidAttribute =
				(GuidAttribute) assembly.GetCustomAttributes(typeof(GuidAttribute), inherit: true)[0];
		}

		public static bool RegisterServer(string iikoLogin, string iikoPassword)
		{
			// These stay 0 until the user and organization exist, so the catch block can tell what
			// to delete.
			var organizationId = 0;
			var userId = 0;
			try
			{
				var serverAddress = Helper.GetIikoServerAddress();
				var uri = new Uri(serverAddress);
				var rightOrganizationLicense = new TokenLicense()
				{
					Address = $"{uri.Scheme}://{uri.Host}",
					Port = uri.Port,
					Codes = new string[] {Convert.ToString(36029602)}
				};
				var apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress,
					SettingsLoader.Instance.Timeout,
					"<admin-login>",
					"<admin-password>");

				var token = apiClient.TokenByLicense(rightOrganizationLicense);

				NLogger.Log.Info("[RegLoader] RegisterServer: Token by License received");

				var userName = Helper.CreateLogin();
				var password = Helper.CreatePassword();

				var count = 0;
				CreateUser createUserReply = null;
				var newBiometricUser = new CreateUser
				{
					UserName = userName,
					Password = password
				};

				// The first attempt uses the bare name, then userName1, userName2 and so on while
				// the reply is null. Once count passes 10 it throws, so there are at most 11
				// attempts, the last using userName10.
				do
				{
					if (count > 10)
						throw new Exception(
							"Failed to create biometric user, please contact techincal support");

					newBiometricUser.UserName = count > 0 ? userName + count : userName;

					createUserReply = apiClient.PostСreateUser(newBiometricUser, token.Token);

					count++;
				} while (createUserReply == null);

				userId = createUserReply.Id;
				NLogger.Log.Info(
					$"[RegLoader:RegisterServer] Created biometric user with id {createUserReply.Id} and login {newBiometricUser.UserName}");

				var biometricUserApiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress,
					SettingsLoader.Instance.Timeout,
					newBiometricUser.UserName,
					newBiometricUser.Password);

				var serverName = Helper.GetServerName();
				var newOrg = new Organization()
				{
					Title = serverName,
					Parent = null,
					ExtId = Helper.GetServerGuid(),
					PluginType = (int) BiometricPlugin.ModuleId == 21016318 ? 2 : 1
				};
				var createOrgReply =
					apiClient.PostOrganizationBody(newOrg);
				// A null reply is a failure, and throwing sends control to the catch block, which
				// deletes the user already created.
				if (createOrgReply == null)
				{
					throw new Exception("Failed to create organization");
				}

				organizationId = createOrgReply.Id;

				var newServer = new Server()
				{
					Addr = uri.Scheme + "://" + uri.Host,
					Port = uri.Port,
					Title = serverName,
					Login = iikoLogin,
					Passwd = iikoPassword,
					Org = createOrgReply.Id
				};
				var isServerCreated = apiClient.TryPostServer(newServer);
				if (!isServerCreated)
				{
					throw new Exception("Failed to create server");
				}

				// These settings hold the new biometric user's login and password for later
				// sessions.
				var settingsData = new SettingsData
				{
					ServerAddress = SettingsLoader.Instance.ServerAddress,
					Timeout = 30000,
					IikoServerAddress = serverAddress,
					Login = newBiometricUser.UserName,
					Pas = newBiometricUser.Password,
					UserName = iikoLogin,
					Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
					RetryCount = 5,
					SentryKey = "https://<sentry-public-key>@bugs.example/20",
					SyncMinutesCount = 300,
					Threshold = 65
				};
				// The stored Password is the lowercase hex SHA-1 of the iiko password's ASCII
				// bytes: BitConverter gives "AB-CD-…", which becomes "abcd…" with 40 characters.
				var bytes = Encoding.ASCII.GetBytes(iikoPassword);
				var sha1 = new SHA1CryptoServiceProvider();
				settingsData.Password = BitConverter.ToString(sha1.ComputeHash(bytes))
					.Replace("-", "")
					.ToLower();

				isServerCreated = SettingsLoader.Instance.TrySaveSettingsToAcs(settingsData);
				if (!isServerCreated)
				{
					NLogger.Log.Error(
						$"[RegLoader:RegisterServer] Failed to save settings to acs");
					throw new Exception("Failed to save settings to acs");
				}

				// Reloads so SettingsLoader.Instance reflects what was just saved.
				SettingsLoader.Instance.LoadSettings();

				var zone = new Zone()
				{
					Title = serverName,
					Org = createOrgReply.Id
				};
				// The zone and org unit results are not checked, so a failure in either does not
				// stop registration.
				var createZoneReply = apiClient.TryPostZone(zone);

				var orgUnit = new OrgUnit()
				{
					ExtKey = new Guid(Helper.GetServerGuid()),
					Org = createOrgReply.Id,
					Title = serverName,
				};
				var createOrgUnitReply = apiClient.TryPostOrgUnit(orgUnit);

				var orgAccess = new OrgAccess()
				{
					User = createUserReply.Id,
					Org = createOrgReply.Id,
					AccessLevel = AccessLevel.Web
				};
				// Gives the new user web-level access to the organization, and a failure here
				// rolls everything back.
				var createOrgAccess = apiClient.TryPostOrgAccess(orgAccess);
				if (!createOrgAccess)
				{
					throw new Exception("Failed to create organization access");
				}
			}
			catch (Exception e)
			{
				NLogger.Log.Error($"[RegLoader:RegisterServer] Error: {e}");
				MessageBox.Show(Properties.Resources.FailReg, Properties.Resources.ProductName);
				var adiminApiClient = new BiometricApiClient(
					SettingsLoader.Instance.ServerAddress,
					30000,
					"<admin-login>",
					"<admin-password>");
				// organizationId is still 0 here if the failure came before the organization was
				// created.
				var deleteOrgResult = adiminApiClient.TryDeleteOrganization(organizationId);
				if (userId != 0)
					adiminApiClient.TryDeleteUser(userId);
				return false;
			}

			return true;
		}
	}
}
