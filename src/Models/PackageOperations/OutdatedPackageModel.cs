/*
 * Pairs an installed package with a newer candidate, holding the key, the current and new versions
 * both as Version values and as full package models, a version string and the package type.
 */
using MelleNia.Models.Files;

namespace MelleNia.Models.PackageOperations;

public class OutdatedPackageModel
{
    public string PackageName { get; set; } = string.Empty;
    public string PackageKey { get; set; } = string.Empty;
    public Version? CurrentVersion { get; set; }
    public Version? NewVersion { get; set; }
    public string SemanticVersion { get; set; } = string.Empty;

    public PackageModel CurrentPackageModel { get; set; } = new PackageModel();
    public PackageModel NewPackageModel { get; set; } = new PackageModel();
    public PackageType PackageType { get; set; }  
}
