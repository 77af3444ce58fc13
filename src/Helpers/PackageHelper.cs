/*
 * Static helpers for the project's package files. They read and deserialize the packages file, the
 * lock file and an installed package's own file, query them for packages and versions, and build
 * keys of the form author/name. Some helpers call the package service over the network to walk
 * dependency trees. Each parse helper rereads its file from disk on every call and turns any read
 * or JSON failure into a domain exception that keeps the original as its inner exception.
 */
using System.Text.Json;
using MelleNia.Models.Files;
using MelleNia.Models.PackageOperations;
using MelleNia.Models.Responses.Methods;
using MelleNia.Services;
namespace MelleNia.Helpers;
public static class PackageHelper
{
    /// <summary>
    /// A single shared service instance serves every dependency lookup, including the recursive
    /// ones.
    /// </summary>
    private static PackageService _packageService = new PackageService();
    /// <summary>
    /// A missing file, empty text and bad JSON all end as PackagesFileParseException. The exception
    /// thrown for empty text inside the try is caught and wrapped again. A JSON literal null yields
    /// an empty model.
    /// </summary>
    public static async Task<PackagesModel> ParseCurrentPackagesFile()
    {
        try
        {
            string json = await File.ReadAllTextAsync(Constants.PACKAGES_FILE_NAME);
            if (string.IsNullOrEmpty(json))
            {
                throw new Exceptions.PackagesFileParseException();
            }

            PackagesModel packagesModel = JsonSerializer.Deserialize<PackagesModel>(json) ?? new PackagesModel();
            return packagesModel;
        }
        catch (Exception e)
        {
            throw new Exceptions.PackagesFileParseException("Failed to parse package.json file. Exception: " + e.Message, e);
        }
    }

    /// <summary>
    /// Same pattern as the packages file, applied to the lock file with LockFileParseException.
    /// </summary>
    public static async Task<PackagesLockModel> ParseCurrentLockFile()
    {
        try
        {
            string json = await File.ReadAllTextAsync(Constants.PACKAGES_LOCK_FILES_NAME);
            if (string.IsNullOrEmpty(json))
            {
                throw new Exceptions.LockFileParseException();
            }

            PackagesLockModel packagesLockModel = JsonSerializer.Deserialize<PackagesLockModel>(json) ?? new PackagesLockModel();
            return packagesLockModel;
        }
        catch (Exception e)
        {
            throw new Exceptions.LockFileParseException("Failed to parse lock file. Exception: " + e.Message, e);
        }
    }

    /// <summary>
    /// Reads the whole lock file and indexes its Packages by key. A key that is not in the lock
    /// file throws from the dictionary, and that error is wrapped as LockFileParseException.
    /// </summary>
    public static async Task<PackageModel> ParseSingleLockFilePackage(string packageKey)
    {
        try
        {
            string json = await File.ReadAllTextAsync(Constants.PACKAGES_LOCK_FILES_NAME);
            if (string.IsNullOrEmpty(json))
            {
                throw new Exceptions.LockFileParseException();
            }

            PackagesLockModel packagesLockModel = JsonSerializer.Deserialize<PackagesLockModel>(json) ?? new PackagesLockModel();
            return packagesLockModel.Packages[packageKey];
        }
        catch (Exception e)
        {
            throw new Exceptions.LockFileParseException("Failed to parse lock file package. Exception: " + e.Message, e);
        }
    }

    /// <summary>
    /// Each check reparses its file, so a missing or malformed file throws instead of returning
    /// false.
    /// </summary>
    public static async Task<bool> IsPackageInPackagesFile(string packageName)
    {
        PackagesModel packagesModel = await ParseCurrentPackagesFile();
        if (packagesModel.Require.ContainsKey(packageName))
        {
            return true;
        }

        return false;
    }

    public static async Task<bool> IsPackageInLockFile(string packageName)
    {
        PackagesLockModel packagesLockModel = await ParseCurrentLockFile();
        if (packagesLockModel.Packages.ContainsKey(packageName))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when the author/name key is present and the locked version equals the given one.
    /// </summary>
    public static async Task<bool> IsPackageWithSpecificVersionInLockFile(PackageModel package)
    {
        PackagesLockModel packagesLockModel = await ParseCurrentLockFile();
        string packageKey = GetPackageKey(package);
        if (packagesLockModel.Packages.ContainsKey(packageKey) &&
            packagesLockModel.Packages[packageKey].Version == package.Version)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts distinct transitive dependencies, fetching each one from the package service. The
    /// visited list is shared across the recursion, so each dependency key is fetched and counted
    /// at most once. For example, if A requires B and C and B requires C, then B counts 1,
    /// recursing into B counts C for 2, and A's own C is skipped, giving 2.
    /// </summary>
    public static async Task<int> GetPackageDependencyCount(PackageModel packageModel, List<string?>? visitedPackages = null)
    {
        // Initialize the list if it's null
        visitedPackages ??= new List<string?>();

        int dependencyCount = 0;
        foreach (KeyValuePair<string, string> dependency in packageModel.Require)
        {
            // Check if the dependency has already been visited to avoid duplicates
            if (!visitedPackages.Contains(dependency.Key))
            {
                // The key is marked visited before the fetch, so a dependency whose lookup returns
                // an empty model is neither counted nor tried again.
                visitedPackages.Add(dependency.Key);

                var dependencyModel = await _packageService.GetSinglePackageAsync(dependency.Key, dependency.Value);
                if (!dependencyModel.IsEmpty())
                {
                    dependencyCount++;
                    dependencyCount += await GetPackageDependencyCount(dependencyModel, visitedPackages);
                }
            }
        }

        return dependencyCount;
    }

    /// <summary>
    /// Reads the package file at storage folder/author/name. An empty file throws
    /// LockFileParseException, which the catch wraps as ParsePackageFileException, like any other
    /// failure.
    /// </summary>
    public static async Task<PackageModel> ParsePackageFileOnDisk(PackageModel packageModel)
    {
        try
        {
            string json = await File.ReadAllTextAsync(Path.Combine(Constants.PACKAGE_STORAGE_FOLDER, packageModel.Author, packageModel.Name, Constants.PACKAGE_FILE_NAME));
            if (string.IsNullOrEmpty(json))
            {
                throw new Exceptions.LockFileParseException();
            }

            return JsonSerializer.Deserialize<PackageModel>(json) ?? new PackageModel();
        }
        catch (Exception e)
        {
            throw new Exceptions.ParsePackageFileException("Failed to parse package file. Exception: " + e.Message, e);
        }
    }
    
    /// <summary>
    /// Builds a flat list of every locked package followed by its dependencies from the service.
    /// The new package's dependencies come next, and the package itself always comes last. Nothing
    /// is deduplicated, so a package reached twice appears twice.
    /// </summary>
    public static async Task<List<PackageModel>> GetAllPotentialInstallPackages(
        PackageModel packageModel, PackagesLockModel currentPackageLockModel)
    {
        var installedPackages = new List<PackageModel>();
        foreach (KeyValuePair<string, PackageModel> package in currentPackageLockModel.Packages)
        {
            installedPackages.Add(package.Value);
            var subPackages = await _packageService.GetPackageDependencies(package.Value);
            foreach (var subPackage in subPackages)
            {
                installedPackages.Add(subPackage);
            }
        }
        
        var packageDependencies = await _packageService.GetPackageDependencies(packageModel);
        foreach (var dependency in packageDependencies)
        {
            installedPackages.Add(dependency);
        }
        installedPackages.Add(packageModel);

        return installedPackages;
    }
    
    public static bool PackagesFileExists()
    {
        return File.Exists(Constants.PACKAGES_FILE_NAME);
    }

    public static bool LockFileExists()
    {
        return File.Exists(Constants.PACKAGES_LOCK_FILES_NAME);
    }

    /// <summary>
    /// The key is used as a path segment, so "author/name" maps to the same author and name folders
    /// that ParsePackageFileOnDisk reads.
    /// </summary>
    public static bool IsPackageOnDisk(string packageKey)
    {
        return File.Exists(Path.Combine(Constants.PACKAGE_STORAGE_FOLDER, packageKey, Constants.PACKAGE_FILE_NAME));
    }

    /// <summary>
    /// Either file on its own counts as initialized; the result is false only when both are absent.
    /// </summary>
    public static bool IsInitialized()
    {
        bool isPackagesFileFound = PackagesFileExists();
        bool isPackageLockFileFound = LockFileExists();
        
        if(!isPackagesFileFound && !isPackageLockFileFound)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Produces the "author/name" key used for lock file entries and taken apart by
    /// SplitPackageKeyString.
    /// </summary>
    public static string GetPackageKey(PackageModel packageModel)
    {
        return packageModel.Author + "/" + packageModel.Name;
    }

    public static bool IsPackageInOutdatedPackageList(List<OutdatedPackageModel> outdatedPackageList, string packageKey)
    {
        return outdatedPackageList.Any(package => package.PackageKey == packageKey);
    }

    /// <summary>
    /// Exactly one slash is required. "acme/utils" gives ("acme", "utils"), while "acme" or "a/b/c"
    /// throws ArgumentException. An empty half, as in "/x", is accepted.
    /// </summary>
    public static (string author, string package) SplitPackageKeyString(string packageKey)
    {
        string[] parts = packageKey.Split('/');
        if (parts.Length != 2)
        {
            throw new ArgumentException("Invalid package string format. Expected 'author/package'.");
        }

        string author = parts[0];
        string package = parts[1];
        return (author, package);
    }

    /// <summary>
    /// Writes a template readme into the current directory, replacing any existing file of that
    /// name.
    /// </summary>
    public static void CreateExampleReadme()
    {
        File.WriteAllText("./readme.md", "\r\n# Your package\r\n\r\nA brief description of your project goes here.\r\n\r\n## Table of Contents\r\n\r\n- [Installation](#installation)\r\n- [Usage](#usage)\r\n- [Contributing](#contributing)\r\n\r\n## Installation\r\n\r\nProvide step-by-step instructions on how to install and set up your project. \r\n");
    }

    /// <summary>
    /// Writes a template changelog the same way, replacing any existing changelog.md in the current
    /// directory.
    /// </summary>
    public static void CreateExampleChangelog()
    {
        File.WriteAllText("./changelog.md", "\r\n# Changelog [1.0.0] - year-month-day\r\n### Added\r\n- Initial release of the package.\r\n- Implemented feature ABC.\r\n\r\n### Changed\r\n- Improved performance in module XYZ.\r\n\r\n### Deprecated\r\n- Deprecated function DeprecatedFunction().\r\n\r\n### Removed\r\n- Removed feature XYZ.\r\n\r\n### Fixed\r\n- Fixed issue with module XYZ.\r\n- Bug fixes and improvements.");
    }

    /// <summary>
    /// Parses the packages file, so this throws rather than returning false when that file is
    /// missing. A null or empty Executable means no executable is set.
    /// </summary>
    public static async Task<bool> IsExecutableSet()
    {
        PackagesModel packagesModel = await PackageHelper.ParseCurrentPackagesFile();
        if (string.IsNullOrEmpty(packagesModel.Executable))
        {
            return false;
        }

        return true;
    }
}
