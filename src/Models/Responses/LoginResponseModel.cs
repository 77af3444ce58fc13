/*
 * Shape of the login reply: a token and an optional user with name and email, matching the JSON
 * that the registry's /api/login route returns.
 */
using System.Text.Json.Serialization;

namespace MelleNia.Models.Responses;

public class LoginResponseModel
{
    [JsonPropertyName("token")]
    public string Token { get; set; } = string.Empty;

    [JsonPropertyName("user")]
    public LoginUserModel? User { get; set; }

    public class LoginUserModel
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("email")]
        public string Email { get; set; } = string.Empty;
    }
}
