/*
 * Groups what is held about one package to add: its name and key, an optional version, the
 * constraint text, its PackageModel and a PackageType.
 */
using MelleNia.Models.Files;

namespace MelleNia.Models.PackageOperations;

public class NewPackageModel
{
    public string PackageName { get; set; } = string.Empty;
    public string PackageKey { get; set; } = string.Empty;
    public Version? Version { get; set; }
    public string SemanticVersion { get; set; } = string.Empty;

    public PackageModel PackageModel { get; set; } = new PackageModel();
    public PackageType PackageType { get; set; }
}
