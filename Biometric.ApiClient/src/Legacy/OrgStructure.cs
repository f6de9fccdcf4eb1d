using System;
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models
{
    /// <summary>
    /// A registered POS server's organisation; ExtId is the POS department or corporation id.
    /// </summary>
    public class Organization
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("ext_id")]
        public string ExtId { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("parent")]
        public int? Parent { get; set; }
        [JsonProperty("plugin_type")]
        public int PluginType { get; set; }
    }

    /// <summary>
    /// The POS server of an organisation, with the plug-in settings as JSON.
    /// </summary>
    public class Server
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("addr")]
        public string Addr { get; set; }
        [JsonProperty("port")]
        public int Port { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("login")]
        public string Login { get; set; }
        [JsonProperty("passwd")]
        public string Passwd { get; set; }
        [JsonProperty("org")]
        public int Org { get; set; }
        [JsonProperty("plugin_settings")]
        public string PluginSettings { get; set; }
    }

    public class OrgUnit
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("org")]
        public int Org { get; set; }
        [JsonProperty("ext_key")]
        public Guid ExtKey { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
    }

    public class Zone
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("org")]
        public int Org { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
    }

    /// <summary>
    /// Grants a server user access to an organisation.
    /// </summary>
    public class OrgAccess
    {
        [JsonProperty("user")]
        public int User { get; set; }
        [JsonProperty("org")]
        public int Org { get; set; }
        [JsonProperty("access_level")]
        public AccessLevel AccessLevel { get; set; }
    }

    public enum AccessLevel
    {
        Read,
        Web
    }

    /// <summary>
    /// A licence pool of an organisation for one module code.
    /// </summary>
    public class DeviceLicense
    {
        [JsonProperty("organization_id")]
        public int OrganizationId { get; set; }
        [JsonProperty("module_id")]
        public string ModuleId { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
    }

    /// <summary>
    /// Catalogue entries of the server (controllers/model/, controllers/type/, org_auth/dealer/); no
    /// caller reads their members.
    /// </summary>
    public class ControllerModel
    {
    }

    public class ControllerType
    {
    }

    public class Dealer
    {
    }
}
