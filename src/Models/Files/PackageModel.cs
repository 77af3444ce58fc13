using System.Text.Json.Serialization;

namespace MelleNia.Models.Files;

/// <summary>
/// A package as the registry, the lock file and vendor/*/package.json describe it.
/// </summary>
[JsonConverter(typeof(PackageModelConverter))]
public class PackageModel
{
    public string Name { get; set; } = string.Empty;
    public string Author { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public Version Version { get; set; } = new Version(0, 0, 0);
    public Dictionary<string, string> Require { get; set; } = [];
    /// <summary>
    /// The version constraint the package was asked for with, such as "^1.2.0".
    /// </summary>
    public string SemanticVersion { get; set; } = string.Empty;

    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Author);
    }
}
