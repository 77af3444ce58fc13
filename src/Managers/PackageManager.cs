using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models.Files;
using MelleNia.Models.PackageOperations;
using MelleNia.Models.Responses.Methods;
using MelleNia.Services;

namespace MelleNia.Managers;

/// <summary>
/// Wires the command-line operations to the package, packages-file, lock-file and operation
/// services. The lock file drives installs when it has entries, and the packages file is only the
/// fallback.
/// </summary>
public class PackageManager : IPackageManager
{
    private readonly IPackageService _packageService;
    private readonly IPackageFileService _packageFileService;
    private readonly ILockFileService _lockFileService;
    private readonly IPackageOperationService _packageOperationService;

    /// <summary>
    /// Each service is built directly here, so every manager instance gets its own set and none can
    /// be passed in.
    /// </summary>
    public PackageManager()
    {
        _packageService = new PackageService();
        _packageFileService = new PackageFileService();
        _lockFileService = new LockFileService();
        _packageOperationService = new PackageOperationService();
    }

    [Obsolete]
    public async Task RemovePackage(string packageKey)
    {
        // Each of the three places is checked on its own, so a package left in only one of them
        // can still be removed.
        var isPackageOnDisk = PackageHelper.IsPackageOnDisk(packageKey);
        var isPackageInLockFile = false;
        var isPackageInPackagesFile = false;

        // The lock and packages files are only read when they exist, so a missing file counts as
        // "not listed" and does not fail.
        if (PackageHelper.LockFileExists())
            isPackageInLockFile = await PackageHelper.IsPackageInLockFile(packageKey);

        if (PackageHelper.PackagesFileExists())
            isPackageInPackagesFile = await PackageHelper.IsPackageInPackagesFile(packageKey);

        // Throws only when the package is found nowhere: not on disk, not in the lock file and not
        // in the packages file.
        if (!isPackageOnDisk && !isPackageInLockFile && !isPackageInPackagesFile)
            throw new PackageNotInstalledException($"Package \"{packageKey}\" is not installed.");

        // The key is split into author and name only to build a model for the log lines, which is
        // why the version is never printed.
        var (packageAuthor, packageName) = PackageHelper.SplitPackageKeyString(packageKey);

        // to log action add auxiliary model
        var basicCurrentPackageModel = new PackageModel { Name = packageName, Author = packageAuthor };

        //remove physical package, lock file record and packages file record
        if (isPackageOnDisk)
        {
            // log some info
            ConsoleHelper.LogPackageEvent(basicCurrentPackageModel, eventMessage: "Removing from disk", logVersion: false);

            // remove physical package
            _packageService.DeletePackageFromDisk(packageKey);
        }

        // The disk files go first, then the lock record, then the packages record. If a later step
        // throws, the earlier ones are already done.
        if (isPackageInLockFile)
        {
            // log some info
            ConsoleHelper.LogPackageEvent(basicCurrentPackageModel, eventMessage: "Removing from lock file", logVersion: false);

            // remove lock file record
            await _lockFileService.RemovePackage(packageKey);
        }

        if (isPackageInPackagesFile)
        {
            // log some info
            ConsoleHelper.LogPackageEvent(basicCurrentPackageModel, eventMessage: "Removing from packages file", logVersion: false);

            // remove packages file record
            await _packageFileService.RemovePackage(packageKey);
        }

        ConsoleHelper.Log($"Finished removal of package \"{packageKey}\".", MessageType.Success);
    }

    /// <summary>
    /// Resolves each requested package and its dependencies into one install plan, then runs it. A
    /// version conflict aborts the whole install with an exception.
    /// </summary>
    public async Task<InstallNewPackagesResponseModel> InstallNewPackages(Dictionary<string, string> packagesDictionary)
    {
        var responseModel = new InstallNewPackagesResponseModel();

        // if no lock file, initialize
        if (!PackageHelper.LockFileExists())
            await _lockFileService.InitializeLockFile();

        // if no packages file, initialize
        if (!PackageHelper.PackagesFileExists())
            await InitPackageFile();

        // ask user for config if not yet set
        if (!await PackageHelper.IsExecutableSet())
        {
            // Asks for the executable path once, before any package is resolved, when none is
            // configured yet.
            var executableService = new PVXExecutableService();
            await executableService.AskToSetExecutablePath();
        }

        // The parsed results are thrown away here. Later checks call the helper again to read the
        // files.
        await PackageHelper.ParseCurrentPackagesFile();
        await PackageHelper.ParseCurrentLockFile();

        // Keyed by package key, so the same root or dependency is added to the plan only once.
        var parsedPackages = new Dictionary<string, PackageModel>();
        var parsedPackagesDependencies = new Dictionary<string, PackageModel>();

        // create operations instructions
        var packageOperationModel = new PackageOperationModel();
        ConsoleHelper.Log("Parsing package operations.", MessageType.Success);

        //cycle through root actual requested packages
        foreach (var (packageName, packageVersion) in packagesDictionary)
        {
            //get package by constraint
            var packageModel = await _packageService.GetSinglePackageAsync(packageName, packageVersion);

            //if package is empty, package not found
            if (packageModel.IsEmpty())
                throw new PackageNotFoundException($"Package \"{packageName}\" could not be found.", new Exception());

            // get package key
            var packageKey = PackageHelper.GetPackageKey(packageModel);

            // check if package is in lock or packages file
            if (await PackageHelper.IsPackageInLockFile(packageKey) ||
                await PackageHelper.IsPackageInPackagesFile(packageKey))
                throw new PackageAlreadyInstalledException($"Package \"{packageName}\" is already installed.", new Exception());

            // add proper semantic version
            if (string.IsNullOrEmpty(packageVersion))
            {
                // Without an explicit constraint, a caret range is built from the resolved
                // version, so 2.3.1 becomes "^2.3.1" and 0.4.2 becomes "^0.4.2", which keeps to
                // 0.4.x from 0.4.2 on.
                packageModel.SemanticVersion = $"^{packageModel.Version}";
            }
            else
                packageModel.SemanticVersion = packageVersion;

            // check if package is in lock file
            if (!await PackageHelper.IsPackageInLockFile(packageKey))
            {
                // Always reached in practice, because a package already in the lock file threw
                // above.
                var package = new NewPackageModel
                {
                    PackageName = packageModel.Name,
                    PackageKey = packageKey,
                    Version = packageModel.Version,
                    SemanticVersion = packageModel.SemanticVersion,
                    PackageModel = packageModel,
                    PackageType = PackageType.Package
                };

                // Dictionary.Add throws if the same key was requested twice in one call.
                parsedPackages.Add(packageKey, packageModel);

                // add package to the model
                packageOperationModel.AddInstallPackage(package);
            }

            // cycle through current root package dependencies
            ConsoleHelper.LogPackageEvent(packageModel, eventMessage: "Resolving dependencies");
            // Only direct dependencies returned by the service are added here. Nothing in this
            // loop recurses into them.
            var listOfDependencies = await _packageService.GetPackageDependencies(packageModel);
            foreach (var dependencyPackageModel in listOfDependencies)
            {
                // Dependencies already in the lock file, already queued by an earlier root, or
                // requested as a root package themselves are skipped.
                var dependencyKey = PackageHelper.GetPackageKey(dependencyPackageModel);

                // check if dependency is already added or requested
                if (await PackageHelper.IsPackageInLockFile(dependencyKey) || packagesDictionary.ContainsKey(dependencyKey))
                    continue;

                // if dependency has been added in a previous iteration, skip
                if (parsedPackagesDependencies.ContainsKey(dependencyKey))
                    continue;

                // The dependency keeps the constraint the service returned and is tagged
                // Dependency instead of Package.
                var packageDependencyModel = new NewPackageModel
                {
                    PackageName = dependencyPackageModel.Name,
                    PackageKey = PackageHelper.GetPackageKey(dependencyPackageModel),
                    Version = dependencyPackageModel.Version,
                    SemanticVersion = dependencyPackageModel.SemanticVersion,
                    PackageModel = dependencyPackageModel,
                    PackageType = PackageType.Dependency
                };

                parsedPackagesDependencies.Add(dependencyKey, dependencyPackageModel);

                packageOperationModel.AddInstallPackage(packageDependencyModel);
            }
        }

        // empty space for proper visuals
        ConsoleHelper.Log("");

        // do operations
        var operationResults = await _packageOperationService.DoPackageOperations(packageOperationModel);

        // check version conflicts
        if (operationResults.VersionConflictsResponseModel.HasConflicts)
        {
            throw new VersionConflictException(operationResults.VersionConflictsResponseModel,
                "Install aborted.");
        }

        // finalize
        return responseModel;
    }

    /// <summary>
    /// Updates only the requested packages that are in the lock file. Keys not in the lock file are
    /// silently ignored.
    /// </summary>
    public async Task UpdateRequestedPackages(Dictionary<string, string> packagesDictionary)
    {
        // Existence is read before initialization, so files created just now are treated as empty
        // and are not parsed.
        var lockFileExists = PackageHelper.LockFileExists();
        var packageFileExists = PackageHelper.PackagesFileExists();

        // io operations
        // if no lock file, initialize
        if (!lockFileExists)
            await _lockFileService.InitializeLockFile();

        // if no packages file, initialize
        if (!packageFileExists)
            await InitPackageFile();

        var currentLockFileModel = new PackagesLockModel();
        var currentPackagesModel = new PackagesModel();

        var lockFilePackageCount = 0;
        var packageFilePackageCount = 0;

        // parse and log info
        if (lockFileExists)
        {
            currentLockFileModel = await PackageHelper.ParseCurrentLockFile();
            lockFilePackageCount = currentLockFileModel.Packages.Count;
        }

        if (packageFileExists)
        {
            currentPackagesModel = await PackageHelper.ParseCurrentPackagesFile();
            packageFilePackageCount = currentPackagesModel.Require.Count;
        }

        // fail if files do not exist
        if (!PackageHelper.IsInitialized())
        {
            // Checked after the files are created above, so this fires only if creating them did
            // not take effect.
            throw new PackagesFileNotInitializedException();
        }

        // fail if there is nothing to install
        if (lockFilePackageCount == 0)
        {
            // With an empty lock file nothing is considered installed, so nothing can be updated,
            // even if the packages file lists packages.
            ConsoleHelper.Log("Nothing to install or update.");
            return;
        }

        // use new Dictionary to keep track of already parsed packages (to prevent possible duplicates)

        var responsePackages = new Dictionary<string, PackageModel>();

        // loop and log requested packages
        foreach (var (packageKey, packageVersion) in packagesDictionary)
        {
            // check if package is in lock file
            if (!await PackageHelper.IsPackageInLockFile(packageKey))
                continue;

            // get package by constraint
            PackageModel package;
            // An explicit version wins. Otherwise the constraint stored in the packages file is
            // used, and if there is none, an empty constraint is passed.
            if (!string.IsNullOrWhiteSpace(packageVersion))
            {
                // get package by requested version
                package = await _packageService.GetSinglePackageAsync(packageKey, packageVersion);
            }
            else
            {
                // get package by current constraint
                var versionConstraint = string.Empty;

                if (await PackageHelper.IsPackageInPackagesFile(packageKey))
                {
                    versionConstraint = currentPackagesModel.Require[packageKey];
                }

                package = await _packageService.GetSinglePackageAsync(packageKey, versionConstraint);
            }

            // if package is empty, package not found
            if (!package.IsEmpty())
                responsePackages.Add(packageKey, package);
        }

        // Throws when none of the requested keys resolved, including when none were in the lock
        // file.
        if (responsePackages.Count > 0)
        {
            // parse package operations
            var parsedPackageUpdateOperations =
                await _packageOperationService.ParsePackageUpdateOperations(responsePackages);

            // do operations
            var operationResults = await _packageOperationService.DoPackageOperations(parsedPackageUpdateOperations);

            // check version conflicts
            if (operationResults.VersionConflictsResponseModel.HasConflicts)
            {
                throw new VersionConflictException(operationResults.VersionConflictsResponseModel,
                    "Update would cause version conflicts, aborted.");
            }
        }
        else
        {
            // An empty result here means no request matched, which is reported as not found
            // instead of "nothing to do".
            throw new PackageNotFoundException("Provided package(s) not found.");
        }
    }

    /// <summary>
    /// A non-empty lock file is installed exactly as locked. Only when it is empty are packages
    /// resolved from the packages file.
    /// </summary>
    public async Task Install()
    {
        var lockFileExists = PackageHelper.LockFileExists();
        var packageFileExists = PackageHelper.PackagesFileExists();

        // io operations
        // if no lock file, initialize
        if (!lockFileExists)
            await _lockFileService.InitializeLockFile();

        // if no packages file, initialize
        if (!packageFileExists)
            await InitPackageFile();

        var currentLockFileModel = new PackagesLockModel();
        var currentPackagesModel = new PackagesModel();

        var lockFilePackageCount = 0;
        var packageFilePackageCount = 0;

        // parse and log info
        if (lockFileExists)
        {
            currentLockFileModel = await PackageHelper.ParseCurrentLockFile();
            lockFilePackageCount = currentLockFileModel.Packages.Count;
        }

        if (packageFileExists)
        {
            currentPackagesModel = await PackageHelper.ParseCurrentPackagesFile();
            packageFilePackageCount = currentPackagesModel.Require.Count;
        }

        // Uses the existence captured before initialization, so this throws only when both files
        // were just created.
        if (!lockFileExists && !packageFileExists)
        {
            throw new PackagesFileNotInitializedException();
        }

        // fail if there is nothing to install
        if (lockFilePackageCount <= 0 && packageFilePackageCount <= 0)
        {
            ConsoleHelper.Log("Nothing to install.");
            return;
        }

        if (lockFilePackageCount > 0)
        {
            ConsoleHelper.Log($"Installing {lockFilePackageCount} package(s) from lock file.",
                MessageType.Success);

            // download and extract
            foreach (var (currentPackageName, currentPackageModel) in currentLockFileModel.Packages)
            {
                // Packages already on disk are skipped, so running the command again only fetches
                // what is missing.
                if (!PackageHelper.IsPackageOnDisk(PackageHelper.GetPackageKey(currentPackageModel)))
                {
                    // log which package is getting installed
                    ConsoleHelper.LogPackageEvent(currentPackageModel, eventMessage: "Installing");

                    await _packageService.DownloadSinglePackage(currentPackageModel);
                }
                else
                {
                    ConsoleHelper.Log($"Package {currentPackageName} is already on disk, skipping.", MessageType.Warning);
                }
            }

            // Counts every lock entry, including ones skipped because they were already on disk.
            ConsoleHelper.Log(
                $"Finished installation of {currentLockFileModel.Packages.Count} packages.", MessageType.Success);
        }
        else if (packageFilePackageCount > 0)
        {
            // parse package operations
            ConsoleHelper.Log("Parsing package install operations.", MessageType.Success);

            // This runs only with an empty lock file, so the requirements are resolved fresh.
            var packageOperations = await _packageOperationService.ParsePackageInstallOperations();
            var operationResults = await _packageOperationService.DoPackageOperations(packageOperations);
            if (operationResults.VersionConflictsResponseModel.HasConflicts)
            {
                throw new VersionConflictException(operationResults.VersionConflictsResponseModel,
                    "Install would cause version conflicts, aborted.");
            }
        }
    }

    /// <summary>
    /// Updates every outdated package. Unlike the other commands it does not create missing files
    /// first.
    /// </summary>
    public async Task Update()
    {
        var lockFileExists = PackageHelper.LockFileExists();
        var packageFileExists = PackageHelper.PackagesFileExists();

        var currentLockFileModel = new PackagesLockModel();

        var lockFilePackageCount = 0;

        // parse and log info
        if (lockFileExists)
        {
            currentLockFileModel = await PackageHelper.ParseCurrentLockFile();
            lockFilePackageCount = currentLockFileModel.Packages.Count;
        }

        if (packageFileExists)
        {
            // The packages file is parsed only for its effect: a malformed file throws here.
            await PackageHelper.ParseCurrentPackagesFile();
        }

        // fail if files do not exist
        if (!PackageHelper.IsInitialized())
        {
            throw new PackagesFileNotInitializedException();
        }

        // fail if there is nothing to install
        if (lockFilePackageCount == 0)
        {
            ConsoleHelper.Log("Nothing to install or update.");
            return;
        }

        // get outdated packages
        var parsedPackageUpdateOperations =
            await _packageOperationService.ParsePackageUpdateOperations(null);

        // do operations
        var operationResults = await _packageOperationService.DoPackageOperations(parsedPackageUpdateOperations);

        // check version conflicts
        if (operationResults.VersionConflictsResponseModel.HasConflicts)
        {
            throw new VersionConflictException(operationResults.VersionConflictsResponseModel,
                "Update would cause version conflicts, aborted.");
        }
    }

    /// <summary>
    /// The defaults give an unnamed package that starts at version "1.0.0".
    /// </summary>
    public async Task InitPackageFile(string packageName = "", string packageAuthor = "",
        string packageDescription = "",
        string initialPackageVersion = "1.0.0")
    {
        await _packageFileService.InitializePackagesFile(packageName, packageAuthor, packageDescription,
            initialPackageVersion);
    }
}
