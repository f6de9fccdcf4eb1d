// Stand-in for the POS front host's plug-in API (Resto.Front.Api): attributes, UI and extensions 006 uses.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module of the plug-in; the host stand-in licenses none and checks none.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Shows the host's on-screen keyboard and returns the text typed, null when cancelled.</summary>
        string ShowKeyboard(string title, string initialText, bool option1, int maxLength, bool option2, bool option3);
    }
}

namespace Resto.Front.Api.Extensions.Deprecated
{
    public static class UserExtensions
    {
        public static IList<IRole> GetUserRoles(this IUser user) => PluginContext.Operations.GetUserRoles(user);
    }
}
