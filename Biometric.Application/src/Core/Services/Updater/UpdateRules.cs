/*
 * Shape of rules.json: the latest version and a map from version to a string that marks required
 * updates.
 */
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Biometric.Application.Core.Services.Updater;

internal sealed class UpdateRules
{    
    [JsonProperty("latest")]
    public Version Latest { get; set; }
    [JsonProperty("versions")]
    public Dictionary<Version, string> Versions { get; set; }
}
