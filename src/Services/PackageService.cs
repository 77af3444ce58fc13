using System.IO.Compression;
using System.Net;
using System.Text.Json;
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Services;
using MelleNia.Models.Files;
using MelleNia.Models.PackageOperations;
using MelleNia.Models.Responses.Methods;

namespace MelleNia.Services
{
    public class PackageService : IPackageService
    {
        /// <summary>
        /// Gets a single package model from the backend api
        /// </summary>
        /// <param name="packageName">The package author/name pair</param>
        /// <param name="packageVersion">The target version of the package.</param>
        /// <returns></returns>
        public async Task<PackageModel> GetSinglePackageAsync(string packageName, string packageVersion = "")
        {
            // An empty version asks the registry for the package without a version segment. A
            // given version is appended as the last path segment.
            string versionParameter = string.IsNullOrEmpty(packageVersion) ? string.Empty : "/" + packageVersion;
            var response = await WebHelper.GetAsync($"{Constants.API.BASE_URL}{Constants.API.ROUTE_PACKAGE_SINGLE}/{packageName}{versionParameter}", SessionStorageService.LoadSession()?.Token);
            if (response.ResponseStatusCode == HttpStatusCode.OK)
            {
                string jsonString = response.ResponseBody;
                if (WebHelper.IsValidJson(jsonString))
                {
                    PackageModel? responseObject = JsonSerializer.Deserialize<PackageModel>(jsonString);
                    if (responseObject != null)
                    {
                        // The requested version string is kept as the SemanticVersion so it can
                        // later be written back into the manifest unchanged. Without a version,
                        // whatever the registry returned is kept.
                        if (!string.IsNullOrEmpty(packageVersion))
                        {
                            responseObject.SemanticVersion = packageVersion;
                        }

                        return responseObject;
                    }
                }
            }
            else if (response.ResponseStatusCode == HttpStatusCode.Forbidden)
            {
                throw new NoPackageAccessException($"You do not have access to the '{packageName}' package.");
            }

            return new PackageModel();
        }

        /// <summary>
        /// Downloads a single package specified with <c>packageModel</c>
        /// </summary>
        /// <param name="packageModel">The package model containing at least the package author, name and the target version.</param>
        /// <exception cref="PackageDownloadException"></exception>
        public async Task DownloadSinglePackage(PackageModel packageModel)
        {
            // Author and name come from the registry response and are used as path segments, so
            // both target folders are checked below before anything on disk is touched.
            string downloadTargetPath = Path.Combine(Constants.PACKAGE_STORAGE_FOLDER, packageModel.Author, packageModel.Name);
            string packageStorageDataFolder = Path.Combine(Constants.PACKAGE_STORAGE_DATA_FOLDER, packageModel.Author, packageModel.Name);

            // The check runs before the delete loop so a name that resolves outside "vendor" can
            // never cause unrelated folders to be emptied.
            if (!IsInsideFolder(Constants.PACKAGE_STORAGE_FOLDER, downloadTargetPath) || !IsInsideFolder(Constants.PACKAGE_STORAGE_DATA_FOLDER, packageStorageDataFolder))
            {
                throw new PackageDownloadException($"Failed to download or extract package \"{packageModel.Author}/{packageModel.Name}\".",
                    new ArgumentException("The package author or name does not resolve to a folder inside the package folders."));
            }

            // The package folder is emptied rather than deleted and recreated, so the folder
            // itself stays in place and only its contents are replaced by the new archive.
            if (Directory.Exists(downloadTargetPath))
            {
                foreach (var file in Directory.GetFiles(downloadTargetPath))
                {
                    File.Delete(file);
                }
                foreach (var directory in Directory.GetDirectories(downloadTargetPath))
                {
                    Directory.Delete(directory, true);
                }
            }
            else
            {
                _ = Directory.CreateDirectory(downloadTargetPath);
            }

            try
            {
                Progress<double> progress = new();
                string downloadUrl = $"{Constants.API.BASE_URL}{Constants.API.ROUTE_PACKAGE_SINGLE}/{packageModel.Author}/{packageModel.Name}/{packageModel.Version}/download";
                string fileName = packageModel.Name + ".zip";

                string downloadFilePath = Path.Combine(downloadTargetPath, fileName);

                // The archive name is built from the package name, so it is checked separately to
                // keep the zip file inside the package folder it is extracted into.
                if (!IsInsideFolder(downloadTargetPath, downloadFilePath))
                {
                    throw new ArgumentException("The package archive path does not resolve to a file inside the package folder.");
                }

                await WebHelper.DownloadFileAsync(downloadUrl, downloadFilePath, progress, SessionStorageService.LoadSession()?.Token);

                // Overwrite is enabled because the archive is extracted into the same folder that
                // holds the zip file itself.
                ZipFile.ExtractToDirectory(downloadFilePath, downloadTargetPath, true);

                string dataFolderInVendorPath = Path.Combine(downloadTargetPath, "data");

                // The data folder under "vendor_data" is only created and never emptied here, so
                // its contents survive an upgrade or downgrade while the vendor folder is wiped.
                if (Directory.Exists(dataFolderInVendorPath) && !Directory.Exists(packageStorageDataFolder))
                {
                    // storage folder for the vendor_data package folder, in case there is a data folder in the vendor download we want to create this package data folder
                    // so the data folder should be preserved if the package is updated
                    Directory.CreateDirectory(packageStorageDataFolder);
                }

                // The archive is removed only after a successful extraction. If any earlier step
                // throws, the zip file stays in the package folder.
                File.Delete(downloadFilePath);
            }
            catch (Exception ex)
            {
                throw new PackageDownloadException($"Failed to download or extract package \"{packageModel.Author}/{packageModel.Name}\".", ex);
            }
        }

        /// <summary>
        /// Gets all dependencies of <c>packageModel</c> and their dependencies.
        /// </summary>
        /// <param name="packageModel">The package model for which to gather the dependencies for.</param>
        /// <param name="dependencyList">A list used for the recursive search used to resolve the dependencies of dependencies.</param>
        /// <param name="visitedPackages">A list used for the recursive search used to resolve the dependencies of dependencies, keeping track of already gathered packages.</param>
        /// <returns>A list of all packages that are dependencies of <c>packageModel</c>.</returns>
        public async Task<List<PackageModel>> GetPackageDependencies(PackageModel packageModel,
            List<PackageModel>? dependencyList = null, List<string>? visitedPackages = null,
            string? rootPackageKey = null)
        {
            // The list and visited set are shared by every recursive call, so each dependency is
            // fetched and added at most once across the whole tree.
            dependencyList ??= [];
            visitedPackages ??= [];
            rootPackageKey ??= PackageHelper.GetPackageKey(packageModel);

            foreach (KeyValuePair<string, string> require in packageModel.Require)
            {
                string currentRequire = require.Key;
                string currentDependencyVersion = require.Value;

                // A key is marked visited before the recursion starts, which stops cycles. For
                // example, with A→B→A and root A, B is added once and A is skipped as the root.
                if (!visitedPackages.Contains(currentRequire))
                {
                    // The root is excluded so a dependency that requires its own parent package
                    // does not list the root as its own dependency.
                    if (currentRequire != rootPackageKey)
                    {
                        visitedPackages.Add(currentRequire);
                        PackageModel singlePackageModel = await GetSinglePackageAsync(require.Key, require.Value);
                        // A dependency the registry cannot return stops the walk, as a missing
                        // root package does, instead of entering the list as an empty model.
                        if (singlePackageModel.IsEmpty())
                            throw new PackageNotFoundException($"Package \"{currentRequire}\" could not be found.");
                        // The constraint from the requiring package overrides whatever
                        // GetSinglePackageAsync set. When two packages require the same
                        // dependency, the constraint seen first during the walk wins.
                        singlePackageModel.SemanticVersion = currentDependencyVersion;
                        dependencyList.Add(singlePackageModel);
                        _ = await GetPackageDependencies(singlePackageModel, dependencyList, visitedPackages, rootPackageKey);
                    }
                }
            }

            return dependencyList;
        }

        /// <summary>
        /// Downloads a package and all of its dependencies. If a dependency is another Package that has its own dependencies
        /// those dependencies will also be resolved (as the name suggests recursively).
        /// </summary>
        /// <param name="packageToInstall">The package to download.</param>
        /// <returns>A <c>PackageDownloadResponseModel</c> containing information about what happened during the installs.
        /// It also contains information about all thrown Exceptions that may have happened.</returns>
        /// <exception cref="PackageDownloadException">Gets thrown in case the download of the root package fails.
        /// Will not be thrown for dependency downloads for the package itself. Instead those exceptions can be
        /// seen in the Exceptions list in the <c>PackageDownloadResponseModel</c></exception>
        [Obsolete("Should probably not be using this method anymore. Since in most cases we gather all of a packages dependencies for a version conflict check anyways, so this method is becoming redundant.")]
        public async Task<DownloadPackageAndDependenciesResponseModel> DownloadPackageAndDependencies(PackageModel packageToInstall)
        {
            string packageKey = PackageHelper.GetPackageKey(packageToInstall);
            DownloadPackageAndDependenciesResponseModel installPackageResponseModel = new()
            {
                RootPackage = packageToInstall
            };

            ConsoleHelper.LogPackageEvent(packageToInstall, EventType.Default, "Resolving dependencies", true);
            List<PackageModel> packageDependencies = await GetPackageDependencies(packageToInstall);

            if (packageDependencies.Count > 0)
            {
                ConsoleHelper.Log($"Package {packageKey} has {packageDependencies.Count} dependencies, downloading these first.", MessageType.Default);

                for (int i = 0; i < packageDependencies.Count; i++)
                {
                    PackageModel currentDependency = packageDependencies[i];
                    string currentDependencyKey = PackageHelper.GetPackageKey(currentDependency);
                    // Dependencies already in the lock file are skipped, so only missing ones are
                    // downloaded here.
                    if (!await PackageHelper.IsPackageInLockFile(currentDependencyKey))
                    {
                        try
                        {
                            ConsoleHelper.LogPackageEvent(currentDependency, EventType.Default, "Downloading", true);
                            await DownloadSinglePackage(currentDependency);
                            installPackageResponseModel.InstalledPackages.Add(currentDependency);
                        }
                        catch (Exception ex)
                        {
                            installPackageResponseModel.Exceptions.Add(ex);
                        }
                    }
                    else
                    {
                        ConsoleHelper.Log("Skipping \"" + currentDependencyKey + "\" since its already installed.", MessageType.Warning);
                    }
                }

                // Any failed dependency download stops the root package from being downloaded.
                if (installPackageResponseModel.Exceptions.Count > 0)
                {
                    return installPackageResponseModel;
                }
                else
                {
                    ConsoleHelper.Log($"Finished dependency download(s) for \"{packageKey}\"@{packageToInstall.Version}", MessageType.Success);
                }
            }

            try
            {
                ConsoleHelper.LogPackageEvent(packageToInstall, EventType.Default, "Downloading", true);
                await DownloadSinglePackage(packageToInstall);
                installPackageResponseModel.InstalledPackages.Add(packageToInstall);
            }
            catch (Exception ex)
            {
                installPackageResponseModel.Exceptions.Add(new PackageDownloadException($"Failed to download root package {packageKey}: {ex.Message}", ex));
            }

            if (installPackageResponseModel.Exceptions.Count > 0)
            {
                return installPackageResponseModel;
            }

            ConsoleHelper.Log("Finished download for \"" + packageKey + "\"@" + packageToInstall.SemanticVersion, MessageType.Success);
            return installPackageResponseModel;
        }

        /// <summary>
        /// Deletes a package from the disk, meaning <c>PackageName</c> folder inside the <c>vendor</c> directory.
        /// </summary>
        /// <param name="packageKey">The unique package key that will also be the package folder name on disk.</param>
        /// <exception cref="PackageDeleteIOException"></exception>
        public void DeletePackageFromDisk(string packageKey)
        {
            // The key is used as a relative path under "vendor", for example "author/name" becomes
            // "vendor/author/name". It is rejected if it resolves outside that folder or to the
            // folder itself.
            string packagesDirectory = Path.Combine(Constants.PACKAGE_STORAGE_FOLDER, packageKey);
            if (!IsInsideFolder(Constants.PACKAGE_STORAGE_FOLDER, packagesDirectory))
            {
                throw new ArgumentException($"The package key \"{packageKey}\" does not resolve to a folder inside the vendor folder.", nameof(packageKey));
            }
            if (Directory.Exists(packagesDirectory))
            {
                try
                {
                    Directory.Delete(packagesDirectory, true);
                }
                catch (IOException ex)
                {
                    throw new PackageDeleteIOException($"Failed delete package \"{packageKey}\".", ex);
                }
            }
        }

        /// <summary>
        /// Checks whether <c>path</c> resolves to a location below <c>baseFolder</c> (and not the base folder itself).
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Both sides are made absolute against the current directory first, so "." and ".."
            // segments in the author or name are resolved before the comparison and cannot hide an
            // escape.
            string relativePath = Path.GetRelativePath(Path.GetFullPath(baseFolder), Path.GetFullPath(path));
            // A relative path of "." means the path is the base folder itself, and ".." or a
            // leading "../" means it climbs out of it. A rooted result means the two paths share
            // no common root, for example on different drives. Any of these is rejected. For
            // example, base "vendor" and path "vendor/acme/lib" gives "acme/lib", which passes,
            // while "vendor/../x" gives "../x", which fails.
            return relativePath != "."
                && relativePath != ".."
                && !relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                && !Path.IsPathRooted(relativePath);
        }
    }
}
