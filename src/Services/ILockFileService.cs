/*
 * Contract for keeping the lock file: creating it, writing a whole lock model, adding packages and
 * removing one by key.
 */
using MelleNia.Helpers;
using MelleNia.Exceptions;
using MelleNia.Models.Files;
using System.Text.Json;

namespace MelleNia.Services
{
    public interface ILockFileService
    {
        public Task AddToLockFile(List<PackageModel> packagesToUpdate);
        public Task InitializeLockFile();
        public Task WriteLockFile(PackagesLockModel newPackagesLockModel);
        public Task RemovePackage(string packageKey);
    }
}
