// Stand-in for the POS back-office host's entities and services (Resto.Data, Resto.Framework.Data, Resto.UI.Common,
// Resto.Common): users, roles, departments and plug-in settings of a session, read from and saved to a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Framework.Data;

namespace Resto.Data
{
    public class Entity
    {
        public Guid Id { get; set; }
    }

    public class Role : Entity
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public DateTime Created { get; set; }
        public bool Deleted { get; set; }

        public override string ToString()
        {
            return NameLocal;
        }
    }

    public class DepartmentEntity : Entity
    {
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public string CrmId { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Department : DepartmentEntity
    {
    }

    public static class DepartmentEntityExtensions
    {
        public static Guid IdOrDefault(this DepartmentEntity department)
        {
            return department?.Id ?? Guid.Empty;
        }
    }

    public enum UserType
    {
        USER,
        EMPLOYEE,
        SUPPLIER,
        CLIENT
    }

    /// <summary>
    /// A card of a user; Slip is its number.
    /// </summary>
    public class Card
    {
        public Card(string slip)
        {
            Slip = slip;
        }

        public string Slip { get; }

        public override string ToString()
        {
            return Slip;
        }
    }

    public class LocalizableValue
    {
        public LocalizableValue(string local)
        {
            Local = local;
        }

        public string Local { get; }

        public override string ToString()
        {
            return Local;
        }
    }

    public class User : Entity
    {
        public string LoginName { get; set; }
        public string NameLocal { get; set; }
        public string Code { get; set; }
        public bool Deleted { get; set; }
        public bool Employee { get; set; }
        public bool PluginUser { get; set; }
        public UserType UserType { get; set; }
        public bool IsAdministrator { get; set; }
        public List<Role> Roles { get; set; } = new List<Role>();
        public Role MainRole { get; set; }

        [JsonIgnore]
        public Role Role => MainRole;
        public Card AuthCard { get; set; }
        public DepartmentEntity PreferredDepartment { get; set; }
        public List<DepartmentEntity> AssignedToDepartments { get; set; } = new List<DepartmentEntity>();
        public List<DepartmentEntity> ResponsibilityDepartments { get; set; } = new List<DepartmentEntity>();
        public string ResponsibilityDepartmentsText { get; set; }

        [JsonIgnore]
        public string IdString => Id.ToString();

        [JsonIgnore]
        public LocalizableValue Name => new LocalizableValue(NameLocal);

        /// <summary>
        /// The login of the user signed in to the host.
        /// </summary>
        public static string GetCurrentLogin()
        {
            return ServerSession.CurrentSession.Login;
        }
    }

    public class UserWithValidationInfo
    {
        public User User { get; set; }
    }

    /// <summary>
    /// The host's helpers for which users the screens list.
    /// </summary>
    public static class UserHelper
    {
        public static bool IsVisible(User user)
        {
            return !user.Deleted;
        }

        public static bool IsVisibleForDepartment(User user, DepartmentEntity department)
        {
            return IsVisible(user) && (user.PreferredDepartment?.Id == department.Id || user.AssignedToDepartments.Any(d => d.Id == department.Id));
        }
    }

    /// <summary>
    /// Settings a plug-in keeps on the host's server, under its key.
    /// </summary>
    public class PluginSettings : Entity
    {
        public PluginSettings(Guid assemblyId, Guid pluginKey, string name, string rawValue)
        {
            Id = assemblyId;
            PluginKey = pluginKey;
            Name = name;
            RawValue = rawValue;
        }

        public Guid PluginKey { get; }
        public string Name { get; }
        public string RawValue { get; }
    }

    /// <summary>
    /// A call to the host's server; the caller runs it through AsyncCallHelper.
    /// </summary>
    public interface IServiceMethodCall<T>
    {
        T Execute();
    }

    internal class ServiceMethodCall<T> : IServiceMethodCall<T>
    {
        private readonly Func<T> _call;

        public ServiceMethodCall(Func<T> call)
        {
            _call = call;
        }

        public T Execute()
        {
            return _call();
        }
    }

    public static class ServiceClientFactory
    {
        public static UsersService UsersService { get; } = new UsersService();
        public static FrontUpdateService FrontUpdateService { get; } = new FrontUpdateService();
    }

    public class UsersService
    {
        public IServiceMethodCall<UserWithValidationInfo> UpdateUser(ByValue<User> user)
        {
            return new ServiceMethodCall<UserWithValidationInfo>(() =>
            {
                // This only replaces the user in the session's memory. Nothing is written to the
                // data file until SaveEntities runs, whereas the host's service stores the user on
                // its server.
                EntityManager.INSTANCE.Put(user.Value);
                return new UserWithValidationInfo { User = user.Value };
            });
        }
    }

    public class FrontUpdateService
    {
        public IServiceMethodCall<object> UpdatePluginSettings(List<ByValue<PluginSettings>> settings)
        {
            return new ServiceMethodCall<object>(() =>
            {
                foreach (var setting in settings)
                {
                    EntityManager.INSTANCE.PutPluginSettings(setting.Value);
                }
                EntityManager.INSTANCE.SaveEntities();
                return null;
            });
        }
    }

    /// <summary>
    /// The session of the signed-in user: the host's server address and the data the host holds,
    /// read from the JSON file the host opens.
    /// </summary>
    public class ServerSession
    {
        public static ServerSession CurrentSession { get; private set; }

        public string ServerUrl { get; private set; }

        public string Login { get; private set; }

        internal string DataFile { get; private set; }

        internal BackOfficeData Data { get; private set; }

        /// <summary>
        /// Signs the user in: reads the data file and makes this the current session.
        /// </summary>
        public static ServerSession Open(string dataFile, string login)
        {
            var data = JsonConvert.DeserializeObject<BackOfficeData>(File.ReadAllText(dataFile));
            CurrentSession = new ServerSession { ServerUrl = data.ServerUrl, Login = login, DataFile = dataFile, Data = data };
            return CurrentSession;
        }
    }

    internal class BackOfficeData
    {
        public string ServerUrl { get; set; }
        public bool IsChain { get; set; }
        public DepartmentEntity Corporation { get; set; }
        public DepartmentEntity Department { get; set; }
        public List<Department> Departments { get; set; } = new List<Department>();
        public List<Role> Roles { get; set; } = new List<Role>();
        public List<User> Users { get; set; } = new List<User>();
        public List<PluginSettings> PluginSettings { get; set; } = new List<PluginSettings>();
    }
}

namespace Resto.Framework.Data
{
    public class ByValue<T>
    {
        public ByValue(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// The host's entities of the current session.
    /// </summary>
    public class EntityManager
    {
        public static EntityManager INSTANCE { get; } = new EntityManager();

        private static Resto.Data.BackOfficeData Data => Resto.Data.ServerSession.CurrentSession.Data;

        public List<T> GetAll<T>()
        {
            return Data.Users.Cast<object>().Concat(Data.Roles).Concat(Data.Departments).Concat(Data.PluginSettings).OfType<T>().ToList();
        }

        public List<T> GetAll<T>(Func<T, bool> predicate)
        {
            return GetAll<T>().Where(predicate).ToList();
        }

        public T Get<T>(Guid id) where T : Resto.Data.Entity
        {
            return GetAll<T>().FirstOrDefault(e => e.Id == id);
        }

        /// <summary>
        /// Writes the entities back to the session's data file.
        /// </summary>
        public void SaveEntities()
        {
            File.WriteAllText(Resto.Data.ServerSession.CurrentSession.DataFile, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        internal void Put(Resto.Data.User user)
        {
            Data.Users.RemoveAll(u => u.Id == user.Id);
            Data.Users.Add(user);
        }

        internal void PutPluginSettings(Resto.Data.PluginSettings settings)
        {
            Data.PluginSettings.RemoveAll(s => s.PluginKey == settings.PluginKey);
            Data.PluginSettings.Add(settings);
        }
    }
}

namespace Resto.UI.Common
{
    public class AsyncCallHelper<T>
    {
        public T Call(Resto.Data.IServiceMethodCall<T> call)
        {
            return call.Execute();
        }
    }
}

namespace Resto.Common
{
    /// <summary>
    /// The host's company: a chain (corporation) or one department.
    /// </summary>
    public class CompanySetup
    {
        public static CompanySetup INSTANCE { get; } = new CompanySetup();

        private static Resto.Data.BackOfficeData Data => Resto.Data.ServerSession.CurrentSession.Data;

        public static bool IsChain => Data.IsChain;

        public static Resto.Data.DepartmentEntity Corporation => Data.Corporation;

        public Resto.Data.DepartmentEntity Department => Data.Department;
    }
}

namespace Resto.Common.Plugins
{
    public class Setting
    {
        public string Key { get; set; }
    }

    public class TextBox : Setting
    {
        public string LabelText { get; set; }
        public bool IsReadonly { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Turns a plug-in's settings into the text the host stores and back.
    /// </summary>
    public static class PluginSettingsService
    {
        public static string Serialize(List<Setting> settings)
        {
            return JsonConvert.SerializeObject(settings.OfType<TextBox>());
        }

        public static IEnumerable<Setting> Deserialize(string raw)
        {
            return JsonConvert.DeserializeObject<List<TextBox>>(raw);
        }
    }
}
