using System.Resources;
using Biometric.Core.Enums;
using Biometric.UI.Interfaces;

namespace Biometric.UI.Common.Localization
{
    /// <summary>
    /// The languages the screens' texts are written in (UI/Resources/Strings.resx).
    /// </summary>
    public enum Language
    {
        English
    }
}

namespace Biometric.UI.Interfaces
{
    /// <summary>
    /// The screens' texts by resource name.
    /// </summary>
    public interface ILocalizationProvider
    {
        string GetResourceByName(string name);
    }
}

namespace Biometric.Application.UI.Resources
{
    /// <summary>
    /// Reads the screens' texts from UI/Resources/Strings.resx; a name the file does not hold reads
    /// as itself.
    /// </summary>
    public sealed class LocalizationProvider : ILocalizationProvider
    {
        private static readonly ResourceManager Strings = new("Biometric.Application.UI.Resources.Strings", typeof(LocalizationProvider).Assembly);

        public string GetResourceByName(string name) => Strings.GetString(name) ?? name;
    }
}

namespace Biometric.Application.UI.Extensions
{
    public static class LocalizationProviderExtensions
    {
        /// <summary>
        /// The text of a controller edit's result, kept in the resources under the status code's name.
        /// </summary>
        public static string GetResourceByStatusCode(this ILocalizationProvider provider, ControllerEditActionStatusCode code) =>
            provider.GetResourceByName(code.ToString());
    }
}
