/*
 * Holds the API token, stored in JSON under "api_token".
 */
using System.Text.Json.Serialization;

namespace MelleNia.Models.Files;

public class SettingsModel
{
    [JsonPropertyName("api_token")]
    public string ApiToken { get; set; } = string.Empty;
}
