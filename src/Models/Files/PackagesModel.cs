/*
 * Maps the project's package.json through System.Text.Json property names. A missing version reads
 * as 1.0.0, and Executable stays null until a value is stored for it.
 */
using System.Text.Json.Serialization;

namespace MelleNia.Models.Files;

/// <summary>
/// The project's package.json.
/// </summary>
public class PackagesModel
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("author")]
    public string Author { get; set; } = string.Empty;

    [JsonPropertyName("description")]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to 1.0.0, which is what an init run with --skip writes, as CommandTests checks.
    /// </summary>
    [JsonPropertyName("version")]
    public Version Version { get; set; } = new Version(1, 0, 0);

    /// <summary>
    /// Keyed "author/name", valued by version constraint.
    /// </summary>
    [JsonPropertyName("require")]
    public Dictionary<string, string> Require { get; set; } = [];

    [JsonPropertyName("executable")]
    public string? Executable { get; set; }
}
