/*
 * Contract for registry packages: fetching one package's metadata, downloading it, collecting its
 * dependencies and deleting an installed package from disk.
 */
using MelleNia.Exceptions;
using MelleNia.Models.Files;
using MelleNia.Models.Responses.Methods;
using MelleNia.Models.Responses;

namespace MelleNia.Services
{
    public interface IPackageService
    {
        Task<PackageModel> GetSinglePackageAsync(string packageName, string packageVersion = "");
        Task DownloadSinglePackage(PackageModel packageModel);
        /// <summary>
        /// Only the package is required; the list, visited names and root key default to null.
        /// </summary>
        Task<List<PackageModel>> GetPackageDependencies(PackageModel packageModel, List<PackageModel>? dependencyList = null, List<string>? visitedPackages = null, string? rootPackageKey = null);
        void DeletePackageFromDisk(string packageKey);

        /// <summary>
        /// Marked obsolete, so any call to it raises a warning.
        /// </summary>
        [Obsolete]
        Task<DownloadPackageAndDependenciesResponseModel> DownloadPackageAndDependencies(PackageModel packageToInstall);
    }
}
