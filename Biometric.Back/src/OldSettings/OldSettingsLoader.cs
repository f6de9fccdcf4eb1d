/*
 * Keeps the plugin's configuration in the restaurant database as one JSON string inside a single
 * text setting, and copies employees and fingerprints from an older server into the biometric API.
 * SaveSettings writes that record through the front update service, and GetCurrentConfig reads it
 * back, repairing a quoted and escaped form by saving it again. GetEmployeesData first loads the
 * configuration, posts every old employee, then reads the server's employees back so each old
 * fingerprint can be linked to a server employee Id before it is posted. Update and
 * ChangeExternally open the editing dialog.
 */
using System;
using System.Linq;
using Resto.UI.Common;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Biometric.ApiClient;
using Biometric.ApiClient.OldModels;
using Biometric.Back.Settings;
using Resto.Data;
using Resto.Common.Plugins;
using Resto.Framework.Data;
using Biometric.ApiClient.Models;
using Employee = Biometric.ApiClient.OldModels.EmployeeModel;
using TextBox = Resto.Common.Plugins.TextBox;


namespace Biometric.Back.OldSettings
{
	public static class OldSettingsLoader
	{
		public static Guid AssemblyId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e30"); // ID плагина, под которым будут храниться настройки
		public static Guid SettingId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e33"); // ID настроек

        /// <summary>
        /// Read once when the type is initialized, so later changes to
        /// SettingsLoader.Instance.ServerAddress are not seen here.
        /// </summary>
        public static Uri ServerAddress = SettingsLoader.Instance.ServerAddress;
		public static bool Exit;
		
		// Глобальный доступ к текущему токену устройства
		public static String ServerToken { get { return instance != null ? instance.NameServerBD : null; } }
		
		// Глобальный доступ к номеру сети ресторанов
		public static Int32 NumberBD { get { return instance != null ? instance.NumberBD : 0; } }		
		

		/// <summary>
		/// Current state of the plugin's configuration
		/// </summary>
		private static OldSettingsData instance {get; set;}


        
		// Static constructor
		static OldSettingsLoader()
		{
			// Default configuration
			instance = new OldSettingsData();

			// Reading the assembly GUID
			Assembly asm = typeof(Assembly).Assembly;
			// Takes the first GuidAttribute found; if the array were empty, the indexer would
			// throw and type initialization would fail.
			GuidAttribute guidAttr = (GuidAttribute)asm.GetCustomAttributes(typeof(GuidAttribute), true)[0];

			// Clearing the flag
			Exit = false;
		}

		/// <summary>
		/// Сохраняет настройки в БД ресторана
		/// </summary>
		/// <param name="config"></param>
		public static void SaveSettings(OldSettingsData config)
		{
			try
			{
				var settingList = new List<Setting>();

				// The whole config goes into one text setting under the key "CoreSettings", which
				// is the key GetCurrentConfig looks up.
				settingList.Add(new TextBox {LabelText = "CoreSettings", Key = "CoreSettings", IsReadonly = false, Value = Newtonsoft.Json.JsonConvert.SerializeObject(config)});
				
				var settingsXml = PluginSettingsService.Serialize(settingList);

				// GetCurrentConfig finds this record by matching PluginKey against SettingId.
				var prefs = new PluginSettings(AssemblyId, SettingId, "BiometricConfig", settingsXml);
				var servicePlO = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(prefs) });
				var call = new AsyncCallHelper<object>();
				call.Call(servicePlO);
			}
			catch (Exception e)
			{
				// The error is shown to the user and then rethrown, so callers still see the
				// failure.
				MessageBox.Show($"{e}", Properties.Resources.ProductName);
				throw;
			}
		}

		/// <summary>
		/// Получает сотрудника из ресторана Ресторана
		/// </summary>
		public static void GetEmployeesData()
		{
			var config = GetCurrentConfig();
			if (config == null)
				return;

			// Employees are fetched before Token() is called on the same client.
			var oldServer = new OldServerClient(config.NameServerBD, "123", 10000);
			var oldEmployees = oldServer.GetEmployees();

			oldServer.Token();

			var departments = EntityManager.INSTANCE.GetAll<Department>();
			var departmentIds = departments.Select(d => d.Id).ToList();
			// The first department becomes the default unit of every copied employee; with no
			// departments the indexer throws.
			Guid defaultDepartmentId = departmentIds[0];



			foreach (Employee oldEmployee in oldEmployees)
			{
				var card = oldEmployee.Card;
				var externalId = oldEmployee.EmployeeId;
				var zonesList = new List<int> { 1 };
				var unitsList = new List<int> { 20};
				// ExtId carries the old EmployeeId, which later links old fingerprints to server
				// employees.
				var employee = new Biometric.ApiClient.Models.Employee { Card = card, ExtId = externalId, Org = config.NumberBD, DefaultUnitId = defaultDepartmentId, AllowedUnits = unitsList, AllowedZones = zonesList };
				var api = new BiometricApiClient(ServerAddress, 10000, Settings.SettingsLoader.Instance.Login, Settings.SettingsLoader.Instance.Pas);
				api.TryPostEmployee(employee);
			}

			var biometricApiClient = new BiometricApiClient(ServerAddress, 10000, Settings.SettingsLoader.Instance.Login, Settings.SettingsLoader.Instance.Pas);
			// Read after the posts so that employees created above already have server Ids.
			var serverEmployees = biometricApiClient.GetEmployee(false);
			var oldFingerprints = oldServer.GetFingerprints();

			var templates = oldFingerprints.Select(info => info.Fingerprint).ToList();
			var fingerNumbers = oldFingerprints.Select(info => info.Number).ToList();

			
			var ownerIds = new List<int?> { };

			try
			{
				// ownerIds gets one entry per fingerprint, in order, null unless an owner is
				// found. The first server employee whose ExtId equals the fingerprint's EmployeeId
				// and whose DefaultUnitId is a known department wins. Example: fingerprints for
				// employees 5 and 9, with only ExtId 5 on the server (Id 42, known department),
				// give [42, null].
				foreach (var oldFingerprint in oldFingerprints)
				{
					ownerIds.Add(null);
					var serverExternalIds = serverEmployees.Select(e => e.ExtId).ToList();
					for (int i = 0; i < serverExternalIds.Count; i++)
					{
						var serverDefaultUnitIds = serverEmployees.Select(e => e.DefaultUnitId).ToList();
						var serverIds = serverEmployees.Select(info => info.Id).ToList();
						var employeeDepartment = departments.FirstOrDefault(d => d.Id == serverDefaultUnitIds[i]);
						if (employeeDepartment != null)
						{
							if (oldFingerprint.EmployeeId == serverExternalIds[i])
							{
								ownerIds[ownerIds.Count - 1] = serverIds[i];
								break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// The loop stops at the first exception; fingerprints left without an entry are
				// skipped by the bounds check below.
				NLogger.Log.Info($"{e}");
			}



			for (int i = 0; i < oldFingerprints.Count; i++)
			{
				// Matches by index: ownerIds[i] holds the owner found for the fingerprint at
				// position i, or null when none was found; such fingerprints are skipped.
				if (i >= ownerIds.Count || ownerIds[i] == null)
					continue;
				// templates and fingerNumbers come from the same list in the same order, so index
				// i refers to the same fingerprint in all three lists.
				var fingerprint = new Biometric.ApiClient.Models.FingerprintModel {Number = fingerNumbers[i], Fingerprint = templates[i],Owner = ownerIds[i].Value};
				biometricApiClient.TryPostFingerprint(fingerprint);
			}
		}

		/// <summary>
		/// Возвращает текущие параметры конфигурации
		/// </summary>
		/// <returns></returns>
		public static OldSettingsData GetCurrentConfig()
		{
			var settingsData = EntityManager.INSTANCE.GetAll<PluginSettings>();
			var BankSettings = settingsData.FirstOrDefault(s => s.PluginKey == SettingId);
			// No saved record yields null, and GetEmployeesData then does nothing.
			if (BankSettings == null)
				return null;
			var settingList = PluginSettingsService.Deserialize(BankSettings.RawValue);
			var Settings = settingList.FirstOrDefault(s => s.Key == "CoreSettings");
			var str = (Settings as TextBox).Value;
			OldSettingsData config = null;
			try
			{
				try
				{
					config = Newtonsoft.Json.JsonConvert.DeserializeObject<OldSettingsData>(str);
				}
				catch (Newtonsoft.Json.JsonException)
				{
					// Handles JSON that was stored as a quoted string. The first and last
					// characters are dropped and every backslash is removed, so "{\"A\":1}"
					// becomes {"A":1}. Saving it again lets the next read take the plain path.
					str = str.Substring(1, str.Length - 2).Replace("\\", "");
					config = Newtonsoft.Json.JsonConvert.DeserializeObject<OldSettingsData>(str);
					SaveSettings(config);
					MessageBox.Show("Settings rewritten", Properties.Resources.ProductName);

				}

			}
			catch (Exception error)
			{
				// On failure config stays null and null is returned.
				MessageBox.Show("Could not convert settings data\nTry to enter settings again", Properties.Resources.ProductName);
				NLogger.Log.Info($"Could not Deserialize SettingsData: {error}");
			}
			
			return config;
		}

		// Called when the administrator requests editing the config
		public static void Update()
		{
			// Clearing the flag
			Exit = false;
			var OldConfigInputBox = new OldConfigInputBox();
			// ShowDialog is modal and blocks until the dialog closes.
			OldConfigInputBox.ShowDialog();
		}

		// Called whenever the configuration gets changed externally
		public static void ChangeExternally(object s, EventArgs a)
		{
			// Has the event-handler signature so it can be subscribed; the arguments are ignored.
			Update();
		}
	}
}
