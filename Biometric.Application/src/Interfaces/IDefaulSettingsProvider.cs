/*
 * Contract exposing default settings keyed by SettingName, with an Initialize step and a
 * single-setting lookup.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;
using System.Collections.Generic;

namespace Biometric.Application.Interfaces
{
    public interface IDefaulSettingsProvider
    {
        public IReadOnlyDictionary<SettingName, Setting> DefaultSettings { get; }
        public void Initialize();
        public Setting GetDefaultSetting(SettingName settingName);
    }
}
