/*
 * Contract for turning requests into package operations and carrying them out. Its methods build
 * operation models for install and update, and list outdated packages for a proposed remove. One
 * checks a set of operations for version conflicts and another performs them.
 */
using MelleNia.Helpers;
using MelleNia.Exceptions;
using MelleNia.Models.Files;
using MelleNia.Models.PackageOperations;
using MelleNia.Models.Responses.Methods;

namespace MelleNia.Services
{
    public interface IPackageOperationService
    {
        Task<PackageOperationModel> ParsePackageInstallOperations();
        /// <summary>
        /// With null, the dictionary argument is optional; a caller may pass its own
        /// name-to-package map.
        /// </summary>
        Task<PackageOperationModel> ParsePackageUpdateOperations(Dictionary<string, PackageModel>? customPackagesDictionary = null);
        Task<List<OutdatedPackageModel>> ParsePackageRemoveOperations(PackagesLockModel potentialPackageLockModel, PackagesModel potentialPackagesModel);
        Task<CheckVersionConflictsResponseModel> PackageOperationsConflictCheck(PackageOperationModel packageOperations);
        Task<PackageOperationsResponseModel> DoPackageOperations(PackageOperationModel packageOperations);
    }
}
