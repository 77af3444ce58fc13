/*
 * Keeps the lock file in step with installed packages, keyed by "Author/Name". AddToLockFile
 * creates the file on first use, inserts or replaces each given package and writes the whole model
 * back, while RemovePackage drops one key and rewrites. Every rewrite goes through WriteLockFile,
 * which serializes the full model as indented JSON and replaces the file's contents.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using MelleNia.Helpers;
using MelleNia.Models.Files;
using static MelleNia.Helpers.ConsoleHelper;
using static MelleNia.Helpers.PackageHelper;

namespace MelleNia.Services
{
    // Create package-lock.json (if it doesn't exist)
    // Add package to package-lock.json installed dependency list.
    // Remove package from package-lock.json package list
    public class LockFileService : ILockFileService
    {
        public async Task AddToLockFile(List<PackageModel> packagesToUpdate)
        {
            if (!LockFileExists())
            {
                await InitializeLockFile();
            }

            PackagesLockModel? lockFile = await ParseCurrentLockFile();

            for (int i = 0; i < packagesToUpdate.Count; i++)
            {
                // The key format must match what callers pass to RemovePackage; author "acme" and
                // name "ui" give "acme/ui". If the list repeats a key, the later entry wins.
                var key = packagesToUpdate[i].Author + "/" + packagesToUpdate[i].Name;
                if (lockFile.Packages.ContainsKey(key))
                {
                    lockFile.Packages[key] = packagesToUpdate[i];
                }
                else
                {
                    lockFile.Packages.Add(key, packagesToUpdate[i]);
                }
            }

            await WriteLockFile(lockFile);
        }

        /// <summary>
        /// Writes an empty lock model, taking its Name from package.json only when that file exists
        /// and parses to a non-null model. Serialization sits outside the try, so its errors
        /// propagate unwrapped, while IOException and other write failures map to the two lock file
        /// exception types.
        /// </summary>
        public async Task InitializeLockFile()
        {
            PackagesLockModel lockModel = new PackagesLockModel();
            string jsonString = string.Empty;

            if (PackagesFileExists())
            {
                PackagesModel? rootPackageModel = await ParseCurrentPackagesFile();

                if (rootPackageModel != null)
                {
                    lockModel.Name = rootPackageModel.Name;
                }
            }

            jsonString = JsonSerializer.Serialize(
                lockModel,
                new JsonSerializerOptions { WriteIndented = true }
            );

            try
            {
                await File.WriteAllTextAsync(Constants.PACKAGES_LOCK_FILES_NAME, jsonString);
            }
            catch (IOException ioException)
            {
                throw new Exceptions.LockFileIOException("Error occurred while writing the lock file.", ioException);
            }
            catch (Exception ex)
            {
                throw new Exceptions.LockFileCreationException("Error occurred during lock file creation.", ex);
            }

            MelleNia.Helpers.ConsoleHelper.Log("Initialized and created lock file.", MessageType.Success);
        }

        public async Task WriteLockFile(PackagesLockModel newPackagesLockModel)
        {
            try
            {
                string jsonContent = JsonSerializer.Serialize(
                    newPackagesLockModel,
                    new JsonSerializerOptions { WriteIndented = true }
                );

                await File.WriteAllTextAsync(Constants.PACKAGES_LOCK_FILES_NAME, jsonContent);
                MelleNia.Helpers.ConsoleHelper.Log("Updated lock file.", MessageType.Success);
            }
            catch (Exception ex)
            {
                throw new Exceptions.LockFileUpdateException("Failed to update lock file.", ex);
            }
        }

        public async Task RemovePackage(string packageKey)
        {
            PackagesLockModel? lockFile = await ParseCurrentLockFile();
            // A missing key is not an error; the file is rewritten either way.
            if (lockFile.Packages.ContainsKey(packageKey))
            {
                lockFile.Packages.Remove(packageKey);
            }

            await WriteLockFile(lockFile);
        }
    }
}
