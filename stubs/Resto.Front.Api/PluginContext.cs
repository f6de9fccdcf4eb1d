// Stand-in for the POS front host's plug-in API (Resto.Front.Api): what a front plug-in sees of its host.
// The host stand-in (stubs/FrontHost) sets PluginContext; this assembly holds no logic and no licences.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>A plug-in the front host creates by its parameterless constructor and disposes on unload.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>The host's services, set by the host before it creates the plug-in.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>The receipt printer the host hands to a menu button; the plug-in uses none of it.</summary>
    public interface IReceiptPrinter
    {
    }

    public interface IOperationService
    {
        /// <summary>Adds a button to the host's plug-ins menu; disposing the result removes it.</summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);
        void AddErrorMessage(string message, string source, TimeSpan timeout = default);
        void AddWarningMessage(string message, string source);
        void AddNotificationMessage(string message, string source, TimeSpan timeout);
        IUser GetCurrentUser();
        /// <summary>Makes the user the one signed in at this terminal.</summary>
        void SignIn(IUser user);
        IList<IRole> GetUserRoles(IUser user);
        /// <summary>Null when no user has this id.</summary>
        IUser TryGetUserById(Guid id);
        /// <summary>Throws when no user has this id.</summary>
        IUser GetUserById(Guid id);
        IList<IUser> GetUsers();
        IRestaurant GetHostRestaurant();
        ITerminalsGroup GetHostTerminalsGroup();
        ITerminalSettings GetHostTerminalSettings();
    }

    public interface IIntegrationService
    {
        /// <summary>The folder where the plug-in keeps its files.</summary>
        string GetDataStorageDirectoryPath();
        IPluginSettings GetPluginSettings(Guid settingsId);
    }
}
