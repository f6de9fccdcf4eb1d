// Stand-in for the POS front host: what PluginContext serves a front plug-in. It serves the host's users,
// roles, restaurant, terminal group, culture and plug-in settings from a JSON file, keeps the menu buttons the
// plug-in adds and shows the host messages and the log on the console. It holds no licences and checks none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.UI;

namespace FrontHost
{
    public sealed class HostServices : IOperationService, IIntegrationService, ILog, IViewManager
    {
        private readonly List<KeyValuePair<string, Action<(IViewManager, IReceiptPrinter)>>> _buttons = new List<KeyValuePair<string, Action<(IViewManager, IReceiptPrinter)>>>();
        private readonly HostData _data;
        private readonly string _dataDirectory;
        private IUser _currentUser;

        /// <summary>Reads the host file and sets PluginContext.</summary>
        public HostServices(string hostFile)
        {
            _data = JsonConvert.DeserializeObject<HostData>(File.ReadAllText(hostFile));
            _dataDirectory = Path.Combine(Path.GetDirectoryName(hostFile), _data.DataDirectory);
            Directory.CreateDirectory(_dataDirectory);
            _currentUser = _data.Users.FirstOrDefault(u => u.Id == _data.CurrentUser);
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
        }

        public string[] MenuButtons
        {
            get { lock (_buttons) return _buttons.Select(b => b.Key).ToArray(); }
        }

        public void Press(string caption)
        {
            Action<(IViewManager, IReceiptPrinter)> callback;
            lock (_buttons)
                callback = _buttons.FirstOrDefault(b => b.Key == caption).Value ?? throw new ArgumentException($"No menu button \"{caption}\"");
            // The receipt printer in the callback's argument is always null here, whereas the
            // front host passes its printer to a plug-in menu button.
            callback((this, null));
        }

        private static void Show(string kind, string source, string message) => Console.WriteLine($"[host {kind}] {source}: {message}");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            var button = new KeyValuePair<string, Action<(IViewManager, IReceiptPrinter)>>(caption, callback);
            lock (_buttons) _buttons.Add(button);
            return new Removal(() => { lock (_buttons) _buttons.Remove(button); });
        }

        /// <summary>
        /// The timeout is ignored and the message goes straight to the console, whereas the front
        /// host keeps the message on screen for that time.
        /// </summary>
        public void AddErrorMessage(string message, string source, TimeSpan timeout = default) => Show("error", source, message);
        public void AddWarningMessage(string message, string source) => Show("warning", source, message);
        public void AddNotificationMessage(string message, string source, TimeSpan timeout) => Show("notification", source, message);

        public IUser GetCurrentUser() => _currentUser;

        public void SignIn(IUser user)
        {
            _currentUser = user;
            Console.WriteLine($"[host] {user.Name} signed in");
        }

        public IList<IRole> GetUserRoles(IUser user) =>
            _data.Roles.Where(r => _data.Users.Any(u => u.Id == user.Id && u.Roles.Contains(r.Id))).ToList<IRole>();

        public IUser TryGetUserById(Guid id) => _data.Users.FirstOrDefault(u => u.Id == id);
        public IUser GetUserById(Guid id) => TryGetUserById(id) ?? throw new KeyNotFoundException($"No user {id}");
        public IList<IUser> GetUsers() => _data.Users.ToList<IUser>();
        public IRestaurant GetHostRestaurant() => _data.Restaurant;
        public ITerminalsGroup GetHostTerminalsGroup() => _data.TerminalsGroup;
        public ITerminalSettings GetHostTerminalSettings() => _data;
        public string GetDataStorageDirectoryPath() => _dataDirectory;

        public IPluginSettings GetPluginSettings(Guid settingsId) =>
            new PluginSettings(_data.PluginSettings.TryGetValue(settingsId, out var values) ? values : new List<string>());

        public void Info(string message) => Console.WriteLine($"INFO  {message}");
        public void Warn(string message) => Console.WriteLine($"WARN  {message}");
        public void Error(string message) => Console.WriteLine($"ERROR {message}");
        public void Error(string message, Exception exception) => Console.WriteLine($"ERROR {message}: {exception}");

        /// <summary>The host's on-screen keyboard: a line typed on the console.</summary>
        public string ShowKeyboard(string title, string initialText, bool option1, int maxLength, bool option2, bool option3)
        {
            // maxLength and the three flags are ignored, so a longer line is returned whole; the
            // host's keyboard stops input at maxLength.
            Console.Write($"{title} [{initialText}]: ");
            return Console.ReadLine();
        }

        private sealed class Removal : IDisposable
        {
            private readonly Action _remove;
            public Removal(Action remove) => _remove = remove;
            public void Dispose() => _remove();
        }

        private sealed class PluginSettings : IPluginSettings
        {
            private readonly List<string> _values;
            public PluginSettings(List<string> values) => _values = values;
            public IList<ISetting> GetSettings() => _values.Select(v => new TextBox { Value = v }).ToList<ISetting>();
        }
    }

    /// <summary>The host data file.</summary>
    public sealed class HostData : ITerminalSettings
    {
        public string CultureName { get; set; } = "en-US";
        [JsonIgnore] public CultureInfo Culture => CultureInfo.GetCultureInfo(CultureName);
        public Restaurant Restaurant { get; set; }
        public TerminalsGroup TerminalsGroup { get; set; }
        /// <summary>The plug-in's data folder, relative to the host file.</summary>
        public string DataDirectory { get; set; } = "data";
        public Guid CurrentUser { get; set; }
        public List<Role> Roles { get; set; } = new List<Role>();
        public List<User> Users { get; set; } = new List<User>();
        /// <summary>Per plug-in settings id, the values of its text boxes.</summary>
        public Dictionary<Guid, List<string>> PluginSettings { get; set; } = new Dictionary<Guid, List<string>>();
    }

    public sealed class Restaurant : IRestaurant
    {
        public Guid DepartmentId { get; set; }
        public string CrmId { get; set; }
        public string CompanyName { get; set; }
    }

    public sealed class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class Role : IRole
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Card { get; set; }
        public string Code { get; set; }
        public UserType Type { get; set; }
        public List<Guid> Roles { get; set; } = new List<Guid>();
    }
}
