/*
 * Gathers a download's root package, each installed package and the exceptions collected along the
 * way.
 */
using MelleNia.Models.Files;

namespace MelleNia.Models.Responses.Methods;

public class DownloadPackageAndDependenciesResponseModel
{
    public PackageModel RootPackage { get; set; } = new PackageModel();
    public List<Exception> Exceptions { get; set; } = new(); 
    public List<PackageModel> InstalledPackages { get; set; } = new();
}
