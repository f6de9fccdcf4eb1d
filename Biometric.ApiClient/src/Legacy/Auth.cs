using Newtonsoft.Json;

namespace Biometric.ApiClient.Models
{
    public class TokenUser
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Asks the server for a registration token against the POS server's licence.
    /// </summary>
    public class TokenLicense
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public string[] Codes { get; set; }
    }

    public class TokenLicenseResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// A server user created with a registration token; the server answers with the same shape.
    /// </summary>
    public class CreateUser
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("username")]
        public string UserName { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
    }

    public class UserResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
