/*
 * Keeps packages installed directly apart from those installed as their dependencies.
 */
using MelleNia.Models.Files;

namespace MelleNia.Models.Responses.Methods;

public class InstallNewPackagesResponseModel
{
    public List<PackageModel> InstalledPackages { get; set; } = [];
    public List<PackageModel> InstalledPackageDependencies { get; set; } = [];
}
