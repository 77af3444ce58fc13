/*
 * The package-manager operations the commands call: install or update everything, remove one
 * package, create the package file, and install or update a given name-to-version map.
 */
using MelleNia.Managers;
using MelleNia.Models.Responses.Methods;

namespace MelleNia.Managers
{
    public interface IPackageManager
    {
        Task Install();
        Task Update();
        Task RemovePackage(string packageKey);
        /// <summary>
        /// The defaults match the values the skip path of init passes explicitly.
        /// </summary>
        Task InitPackageFile(string packageName = "", string packageAuthor = "", string packageDescription = "", string initialPackageVersion = "1.0.0");
        Task<InstallNewPackagesResponseModel> InstallNewPackages(Dictionary<string, string> packagesDictionary);
        Task UpdateRequestedPackages(Dictionary<string, string> packagesDictionary);
    }
}
