/*
 * Gathers the installs, updates and removals planned for one run, with each list keyed by
 * PackageKey.
 */
using MelleNia.Models.Files;

namespace MelleNia.Models.PackageOperations;

public class PackageOperationModel
{
    public List<NewPackageModel> PackagesToInstall { get; set; } = new();
    public List<OutdatedPackageModel> PackagesToUpdate { get; set; } = new();
    public List<OutdatedPackageModel> PackagesToRemove { get; set; } = new();
    
    /// <summary>
    /// A package whose key is already in the list is ignored, so the first entry for a key wins;
    /// each list is checked only against itself, so one key can appear in more than one list.
    /// </summary>
    public void AddInstallPackage(NewPackageModel newPackage)
    {
        if (PackagesToInstall.Any(package => package.PackageKey == newPackage.PackageKey)) return;
        PackagesToInstall.Add(newPackage);
    }
    
    public void AddUpdatePackage(OutdatedPackageModel newPackage)
    {
        if (PackagesToUpdate.Any(package => package.PackageKey == newPackage.PackageKey)) return;
        PackagesToUpdate.Add(newPackage);
    }
    
    public void AddRemovePackage(OutdatedPackageModel newPackage)
    {
        if (PackagesToRemove.Any(package => package.PackageKey == newPackage.PackageKey)) return;
        PackagesToRemove.Add(newPackage);
    }
    
    /// <summary>
    /// True when at least one of the three lists has an entry.
    /// </summary>
    public bool NeedOperations()
    {
        return PackagesToInstall.Count > 0 || PackagesToUpdate.Count > 0 || PackagesToRemove.Count > 0;
    }
}
