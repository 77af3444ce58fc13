using System.Text.Json.Serialization;

namespace MelleNia.Models.Files;

/// <summary>
/// The project's package-lock.json.
/// </summary>
public class PackagesLockModel
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Keyed "author/name".
    /// </summary>
    [JsonPropertyName("packages")]
    public Dictionary<string, PackageModel> Packages { get; set; } = [];
}
