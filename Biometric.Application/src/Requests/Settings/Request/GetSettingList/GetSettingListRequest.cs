/*
 * Lists the settings by matching each SettingName value to the ISettingsProvider property of the
 * same name through reflection and reading it from the provider.
 */
using System.Globalization;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using MediatR;

namespace Biometric.Application.Requests.Settings.Request.GetSettingList
{
    /// <summary>
    /// Every terminal setting with its current value (a setting not stored yet with its default),
    /// except the sign-in credentials.
    /// </summary>
    public class GetSettingListRequest : IRequest<List<SettingView>>
    {
    }

    public class GetSettingListRequestHandler : IRequestHandler<GetSettingListRequest, List<SettingView>>
    {
        /// <summary>
        /// These names are removed before any property is looked up, so their values are never
        /// read.
        /// </summary>
        private static readonly SettingName[] Hidden = [SettingName.Login, SettingName.Password, SettingName.WIFI_PASSWORD];
        private readonly ISettingsProvider _settingsProvider;

        public GetSettingListRequestHandler(ISettingsProvider settingsProvider) => _settingsProvider = settingsProvider;

        public Task<List<SettingView>> Handle(GetSettingListRequest request, CancellationToken cancellationToken) =>
            Task.FromResult(Enum.GetValues<SettingName>().Except(Hidden)
                .Select(name => (name, property: typeof(ISettingsProvider).GetProperty(name.ToString())))
                .Where(s => s.property is not null)
                .Select(s => new SettingView { Name = s.name.ToString(), Value = Convert.ToString(s.property!.GetValue(_settingsProvider), CultureInfo.InvariantCulture) })
                .ToList());
    }
}
