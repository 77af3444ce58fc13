/*
 * Turns the package manifest and lock file into install, update and remove operations and then
 * carries them out. ParsePackageInstallOperations or ParsePackageUpdateOperations fetch each
 * required package and its dependency tree from the registry through the package service and sort
 * them into a PackageOperationModel. DoPackageOperations takes that model and projects the
 * resulting lock and manifest state through PackageOperationsConflictCheck. It derives remove
 * operations from that projection with ParsePackageRemoveOperations, and only when no version
 * conflict is reported does it download, delete and rewrite files. Each method parses the manifest
 * and lock file again through PackageHelper, so the only state passed between calls is the
 * operation model itself.
 */
using MelleNia.Helpers;
using MelleNia.Services;
using MelleNia.Models.Files;
using MelleNia.Models.PackageOperations;
using MelleNia.Models.Responses.Methods;

namespace MelleNia.Services
{
    public class PackageOperationService : IPackageOperationService
    {
        private readonly IPackageService _packageService;
        private readonly IPackageFileService _packageFileService;
        private readonly ILockFileService _lockFileService;

        /// <summary>
        /// Each instance builds its own concrete package, package file and lock file services, so
        /// these collaborators cannot be swapped through the constructor.
        /// </summary>
        public PackageOperationService()
        {
            _packageService = new PackageService();
            _packageFileService = new PackageFileService();
            _lockFileService = new LockFileService();
        }

        /// <summary>
        /// Parses the packages in the "package.json" file and prepares all the installs the package manager needs to do into one <c>PackageOperationModel</c>.
        /// </summary>
        /// <returns>A <c>PackageOperationModel</c> for all the needed installs.</returns>
        public async Task<PackageOperationModel> ParsePackageInstallOperations()
        {
            PackageOperationModel responseModel = new();
            // The manifest's Require map pairs each package name with the version string asked
            // for, and that string is sent to the registry as the version to fetch.
            PackagesModel currentPackagesModel = await PackageHelper.ParseCurrentPackagesFile();
            Dictionary<string, PackageModel> currentPackagesDictionary = [];

            foreach (KeyValuePair<string, string> package in currentPackagesModel.Require)
            {
                // A forbidden response makes GetSinglePackageAsync throw NoPackageAccessException,
                // which ends the whole parse, while other failures return an empty model.
                PackageModel packageModel = await _packageService.GetSinglePackageAsync(package.Key, package.Value);
                // Packages the registry could not return are left out, as the update path does.
                if (packageModel.IsEmpty())
                    continue;
                string packageKey = PackageHelper.GetPackageKey(packageModel);
                string semVer = package.Value;
                // GetSinglePackageAsync only copies a non-empty version string, so this assignment
                // also gives a package required with an empty version an empty SemanticVersion.
                packageModel.SemanticVersion = semVer;
                // Keyed by the package key, so two Require entries that resolve to the same key
                // collapse into one, and the later entry wins.
                currentPackagesDictionary[packageKey] = packageModel;
            }

            // The lock file is not consulted here: every required package and every dependency
            // becomes an install operation, whether or not it is already installed.
            foreach (var package in currentPackagesDictionary)
            {
                string currentPackageKey = package.Key;
                PackageModel currentPackageModel = package.Value;

                // Returns the flattened dependency tree without the root and throws
                // PackageNotFoundException if any dependency cannot be fetched. Each call starts
                // with a fresh visited list, so a dependency shared by two required packages is
                // returned for both and passed to AddInstallPackage once for each.
                List<PackageModel> dependencies = await _packageService.GetPackageDependencies(package.Value);

                ConsoleHelper.LogPackageEvent(package.Value, EventType.Default, "Resolving dependencies", true);
                NewPackageModel packageInstallOperation = new()
                {
                    PackageName = currentPackageModel.Name,
                    PackageKey = currentPackageKey,
                    Version = currentPackageModel.Version,
                    SemanticVersion = currentPackageModel.SemanticVersion,
                    PackageModel = currentPackageModel,
                    PackageType = PackageType.Package
                };

                // will always be a package type package
                responseModel.AddInstallPackage(packageInstallOperation);

                // Each dependency is added right after its root package, typed as Dependency so
                // DoPackageOperations keeps it out of the manifest.
                foreach (PackageModel dependency in dependencies)
                {
                    string dependencyKey = PackageHelper.GetPackageKey(dependency);
                    NewPackageModel installOperation = new()
                    {
                        PackageName = dependency.Name,
                        PackageKey = dependencyKey,
                        Version = dependency.Version,
                        SemanticVersion = dependency.SemanticVersion,
                        PackageModel = dependency,
                        PackageType = PackageType.Dependency
                    };
                    responseModel.AddInstallPackage(installOperation);
                }
            }

            return responseModel;
        }

        /// <summary>
        /// Parses the packages in the "package.json" file along with the packages in the "package-lock.json" file
        /// and prepares all the updates and installs the package manager needs to do into one <c>PackageOperationModel</c>.
        /// <param name="customPackagesDictionary">Can be used to customize packages before preparing update operations.</param>
        /// </summary>
        /// <returns>A <c>PackageOperationModel</c> for all the needed updates and installs.</returns>
        public async Task<PackageOperationModel> ParsePackageUpdateOperations(Dictionary<string, PackageModel>? customPackagesDictionary = null)
        {
            ConsoleHelper.Log("Parsing potential package updates.", MessageType.Success);
            PackageOperationModel responseModel = new();
            PackagesModel currentPackagesModel = await PackageHelper.ParseCurrentPackagesFile();
            // The lock model's raw keys are used later for the dependency lookups, while its
            // entries are re-read one by one below.
            PackagesLockModel currentPackagesLockModel = await PackageHelper.ParseCurrentLockFile();

            Dictionary<string, PackageModel> currentPackagesDictionary;

            // A supplied dictionary replaces the registry lookup entirely, so its values must
            // already carry the target versions. Its keys are what the dependency check below
            // compares against.
            if (customPackagesDictionary != null)
            {
                currentPackagesDictionary = customPackagesDictionary;
            }
            else
            {
                currentPackagesDictionary = [];

                foreach (KeyValuePair<string, string> package in currentPackagesModel.Require)
                {
                    // Unlike the install path, SemanticVersion is not set here, so it is present
                    // only when GetSinglePackageAsync copied a non-empty version string.
                    PackageModel packageModel = await _packageService.GetSinglePackageAsync(package.Key, package.Value);
                    if (!packageModel.IsEmpty())
                    {
                        string packageKey = PackageHelper.GetPackageKey(packageModel);
                        currentPackagesDictionary[packageKey] = packageModel;
                    }
                }
            }

            Dictionary<string, PackageModel> currentLockPackagesDictionary = [];

            // Each locked entry is re-read through ParseSingleLockFilePackage by its raw key and
            // re-keyed with GetPackageKey, so lookups below use the same key form as the required
            // packages.
            foreach (KeyValuePair<string, PackageModel> package in currentPackagesLockModel.Packages)
            {
                PackageModel packageModel = await PackageHelper.ParseSingleLockFilePackage(package.Key);
                string packageKey = PackageHelper.GetPackageKey(packageModel);
                currentLockPackagesDictionary[packageKey] = packageModel;
            }

            foreach (var package in currentPackagesDictionary)
            {
                PackageModel packageModel = package.Value;
                string packageKey = PackageHelper.GetPackageKey(packageModel);

                // A locked required package becomes an update only when the fetched version
                // differs from the locked one, and equal versions produce no operation. For
                // example, locked 1.0.0 against a fetched 1.2.0 gives CurrentVersion 1.0.0 and
                // NewVersion 1.2.0; a lower fetched version also gives an update, which
                // DoPackageOperations logs as a downgrade.
                if (currentLockPackagesDictionary.ContainsKey(packageKey))
                {
                    PackageModel currentLockFilePackageModel = currentLockPackagesDictionary[packageKey];

                    if (packageModel.Version != currentLockFilePackageModel.Version)
                    {
                        OutdatedPackageModel outdatedPackageModel = new()
                        {
                            PackageName = packageModel.Name,
                            PackageKey = packageKey,
                            CurrentVersion = currentLockFilePackageModel.Version,
                            NewVersion = packageModel.Version,
                            CurrentPackageModel = currentLockFilePackageModel,
                            NewPackageModel = packageModel
                        };
                        responseModel.AddUpdatePackage(outdatedPackageModel);
                    }
                }
                else
                {
                    // A required package missing from the lock file becomes a fresh install of
                    // type Package.
                    NewPackageModel packageInstallOperation = new()
                    {
                        PackageName = packageModel.Name,
                        PackageKey = packageKey,
                        Version = packageModel.Version,
                        PackageModel = packageModel,
                        PackageType = PackageType.Package
                    };
                    responseModel.AddInstallPackage(packageInstallOperation);
                }

                // Dependencies are checked for locked and newly required packages alike.
                List<PackageModel> dependencies = await _packageService.GetPackageDependencies(packageModel);

                foreach (PackageModel dependency in dependencies)
                {
                    // Three cases follow. A dependency that is locked but not required is checked
                    // for a version change. One that is locked and required is left to the outer
                    // loop. One that is not locked becomes an install even if it is also required.
                    string dependencyKey = PackageHelper.GetPackageKey(dependency);

                    // check if the dependency is already installed
                    if (currentPackagesLockModel.Packages.ContainsKey(dependencyKey))
                    {
                        // check if the dependency is maybe in the package.json file, if so we ignore the outdated dependency, instead this will be handled above during outdated package checks
                        if (!currentPackagesDictionary.ContainsKey(dependencyKey))
                        {
                            // The locked copy of the dependency is parsed again here rather than
                            // taken from the dictionary built above.
                            PackageModel dependencyLockFilePackage = await PackageHelper.ParseSingleLockFilePackage(dependencyKey);

                            // check if the versions arent the same
                            if (dependency.Version != dependencyLockFilePackage.Version)
                            {
                                // Unlike top-level updates, this update is marked as a Dependency.
                                OutdatedPackageModel outdatedPackageModel = new()
                                {
                                    PackageName = dependency.Name,
                                    PackageKey = dependencyKey,
                                    CurrentVersion = dependencyLockFilePackage.Version,
                                    NewVersion = dependency.Version,
                                    CurrentPackageModel = dependencyLockFilePackage,
                                    NewPackageModel = dependency,
                                    PackageType = PackageType.Dependency
                                };
                                responseModel.AddUpdatePackage(outdatedPackageModel);
                            }
                        }
                    }
                    else
                    {
                        NewPackageModel installOperation = new()
                        {
                            PackageName = dependency.Name,
                            PackageKey = dependencyKey,
                            Version = dependency.Version,
                            PackageModel = dependency,

                            PackageType = PackageType.Dependency
                        };
                        responseModel.AddInstallPackage(installOperation);
                    }
                }
            }

            // The returned model never holds remove operations, because DoPackageOperations
            // derives those itself.
            return responseModel;
        }

        /// <summary>
        /// Parses the current packages and packages lock model in an attempt to find packages that are
        /// not needed anymore, both by the package.json and packages listed in the package-lock.json file.
        /// </summary>
        /// <param name="potentialPackageLockModel">Current lock file model with eventual updates, installs and removes already made to it.</param>
        /// <param name="potentialPackagesModel">Current packages file model with eventual updates and installs already made to it.</param>
        public async Task<List<OutdatedPackageModel>> ParsePackageRemoveOperations(PackagesLockModel potentialPackageLockModel, PackagesModel potentialPackagesModel)
        {
            List<OutdatedPackageModel> packagesToRemove = [];

            // Both files are parsed and the results discarded; the projected models passed in are
            // what the checks below examine.
            _ = await PackageHelper.ParseCurrentPackagesFile();
            _ = await PackageHelper.ParseCurrentLockFile();

            // Unless both a manifest and a lock file exist, the list stays empty.
            if (PackageHelper.PackagesFileExists())
            {
                PackagesModel currentPackageModel = potentialPackagesModel;

                if (PackageHelper.LockFileExists())
                {
                    foreach (KeyValuePair<string, PackageModel> package in potentialPackageLockModel.Packages)
                    {
                        // The key comes from the model rather than the dictionary key, and it is
                        // compared against Require keys and the projected manifest.
                        string packageKey = PackageHelper.GetPackageKey(package.Value);

                        bool isDependencyOfOtherPackageInLockFile = false;
                        // True when another locked package requires this one.
                        foreach (KeyValuePair<string, PackageModel> otherPackage in potentialPackageLockModel.Packages)
                        {
                            // The dictionary key, not the computed key, is what stops a package
                            // from counting as its own dependent.
                            if (otherPackage.Key != package.Key && otherPackage.Value.Require.ContainsKey(packageKey))
                            {
                                isDependencyOfOtherPackageInLockFile = true;
                                break;
                            }
                        }

                        bool isMainPackage = false;

                        // Anything still listed in the projected manifest is kept regardless of
                        // dependents.
                        if (currentPackageModel.Require.ContainsKey(packageKey))
                        {
                            isMainPackage = true;
                        }

                        if (!isDependencyOfOtherPackageInLockFile && !isMainPackage)
                        {
                            // would also be a dependency of package in lockfile, so its not dependant by any package
                            // since its also not the main package in the packages model that means this package is not needed anymore
                            List<string> lockFileDependencyKeys = [];

                            // This list gathers the Require keys of every locked package,
                            // including the candidate itself, so a package that lists its own key
                            // is still kept. The list is rebuilt for each candidate.
                            foreach (var lockFilePackage in potentialPackageLockModel.Packages)
                            {
                                PackageModel lockFilePackageModel = lockFilePackage.Value;
                                foreach (KeyValuePair<string, string> lockFileDependency in lockFilePackageModel.Require)
                                {
                                    lockFileDependencyKeys.Add(lockFileDependency.Key);
                                }
                            }

                            // Removal is one pass over an unchanged lock model. If A requires B
                            // and A leaves the manifest, A is removed but B stays, because A is
                            // still in the model when B is checked.
                            if (!lockFileDependencyKeys.Contains(packageKey))
                            {
                                PackageModel packageModel = package.Value;
                                // Current and new fields carry the same locked model and version,
                                // since nothing replaces a removed package.
                                packagesToRemove.Add(new OutdatedPackageModel()
                                {
                                    PackageName = packageModel.Name,
                                    PackageKey = packageKey,
                                    CurrentVersion = packageModel.Version,
                                    NewVersion = packageModel.Version,
                                    SemanticVersion = packageModel.SemanticVersion,
                                    CurrentPackageModel = packageModel,
                                    NewPackageModel = packageModel,

                                    PackageType = PackageType.Package
                                });
                            }
                        }
                    }
                }
            }

            return packagesToRemove;
        }

        public async Task<CheckVersionConflictsResponseModel> PackageOperationsConflictCheck(PackageOperationModel packageOperations)
        {
            PackagesLockModel currentPackagesLockModel = await PackageHelper.ParseCurrentLockFile();
            PackagesLockModel potentialPackageLockModel = new();
            // The freshly parsed manifest is changed in place and serves as the projected
            // manifest; nothing in this method writes it back.
            PackagesModel currentPackageModel = await PackageHelper.ParseCurrentPackagesFile();

            // The projection is a shallow copy of the lock dictionary: entries are the same model
            // objects, but adding or replacing keys leaves the parsed lock model untouched.
            foreach (var package in currentPackagesLockModel.Packages)
            {
                PackageModel packageModel = package.Value;
                string packageKey = package.Key;
                potentialPackageLockModel.Packages.Add(packageKey, packageModel);
            }

            // update existing lockfile model with update info so we have the correct target packages and can properly check for version conflicts later
            foreach (OutdatedPackageModel packageToUpdate in packageOperations.PackagesToUpdate)
            {
                // Updates only replace entries that are already locked, so an update for an
                // unlocked key changes nothing in the lock projection.
                if (potentialPackageLockModel.Packages.ContainsKey(packageToUpdate.PackageKey))
                {
                    potentialPackageLockModel.Packages[packageToUpdate.PackageKey] = packageToUpdate.NewPackageModel;
                }

                if (currentPackageModel.Require.ContainsKey(packageToUpdate.PackageKey))
                {
                    // A required package takes whatever SemanticVersion the update carries.
                    currentPackageModel.Require[packageToUpdate.PackageKey] = packageToUpdate.SemanticVersion;
                }
            }

            // update existing lockfile model with install info so we have the correct target packages and can properly check for version conflicts later
            foreach (NewPackageModel packageToInstall in packageOperations.PackagesToInstall)
            {
                // The ContainsKey guard keeps the first model when a key is installed twice or is
                // already locked, so Add cannot throw here.
                if (!potentialPackageLockModel.Packages.ContainsKey(packageToInstall.PackageKey))
                {
                    potentialPackageLockModel.Packages.Add(packageToInstall.PackageKey, packageToInstall.PackageModel);
                }

                // Only Package-type installs enter the manifest, while dependencies live in the
                // lock projection alone.
                if (packageToInstall.PackageType == PackageType.Package && !currentPackageModel.Require.ContainsKey(packageToInstall.PackageKey))
                {
                    currentPackageModel.Require.Add(packageToInstall.PackageKey, packageToInstall.SemanticVersion);
                }
            }

            // Conflicts are checked against the projected lock model, so they reflect the state
            // after all installs and updates and before any removes.
            CheckVersionConflictsResponseModel packageUpdateVersionConflicts = VersionHelper.CheckForUpdateVersionConflicts(potentialPackageLockModel);
            // The projections go back in the response so DoPackageOperations can hand them to
            // ParsePackageRemoveOperations.
            packageUpdateVersionConflicts.PotentialPackageLockModel = potentialPackageLockModel;
            packageUpdateVersionConflicts.PotentialPackagesModel = currentPackageModel;
            return packageUpdateVersionConflicts;
        }

        /// <summary>
        /// Executes <c>PackageOperationModel</c>, does all the needed installs and updates and handles conflicts.
        /// </summary>
        /// <returns>A <c>PackageOperationsResponseModel</c> containing information about how the operation went and what errors or version conflicts occured.</returns>
        public async Task<PackageOperationsResponseModel> DoPackageOperations(PackageOperationModel packageOperations)
        {
            PackageOperationsResponseModel responseModel = new();

            // Check version conflicts, we need to check them BEFORE any removes, cause the updates could otherwise delete packages we still need
            CheckVersionConflictsResponseModel versionConflictsResponseModel = await PackageOperationsConflictCheck(packageOperations);

            // now with all installs, updates and potential removes done, we can parse and set our remove operations correctly
            foreach (OutdatedPackageModel packageToRemove in await ParsePackageRemoveOperations(versionConflictsResponseModel.PotentialPackageLockModel, versionConflictsResponseModel.PotentialPackagesModel))
            {
                // Removes are appended to the caller's operation model, so this call changes the
                // model it was given.
                packageOperations.AddRemovePackage(packageToRemove);
            }

            // The check runs after the removes are appended, so a run with only removes still
            // proceeds.
            if (packageOperations.NeedOperations())
            {
                if (!versionConflictsResponseModel.HasConflicts)
                {
                    // log package name and versions to install
                    ConsoleHelper.LogPackageOperations(packageOperations);

                    // The lock and manifest are parsed again instead of reusing the projections,
                    // and these fresh models are what get written at the end.
                    PackagesLockModel currentLockFileModel = await PackageHelper.ParseCurrentLockFile();
                    PackagesModel currentPackagesFileModel = await PackageHelper.ParseCurrentPackagesFile();
                    bool shouldUpdatePackagesFile = false;

                    if (packageOperations.PackagesToInstall.Count > 0)
                    {
                        ConsoleHelper.Log($"Installing {packageOperations.PackagesToInstall.Count} packages:", MessageType.Success);
                        foreach (NewPackageModel package in packageOperations.PackagesToInstall)
                        {
                            ConsoleHelper.LogPackageEvent(package.PackageModel, EventType.Default, "Installing", true);
                            await _packageService.DownloadSinglePackage(package.PackageModel);
                            // Each download happens before its lock entry is added, and the files
                            // are written only after all steps. A failing download therefore ends
                            // the run with earlier packages on disk and no file rewritten. Add
                            // throws if the key is already in the lock model, so each install key
                            // must be unlocked and listed once.
                            currentLockFileModel.Packages.Add(package.PackageKey, package.PackageModel);
                            if (package.PackageType == PackageType.Package && !currentPackagesFileModel.Require.ContainsKey(package.PackageKey))
                            {
                                currentPackagesFileModel.Require.Add(package.PackageKey, package.SemanticVersion);
                                shouldUpdatePackagesFile = true;
                            }
                        }
                    }

                    if (packageOperations.PackagesToUpdate.Count > 0)
                    {
                        ConsoleHelper.Log($"Updating {packageOperations.PackagesToUpdate.Count} packages:", MessageType.Success);
                        foreach (OutdatedPackageModel outdatedPackageModel in packageOperations.PackagesToUpdate)
                        {
                            // The comparison only picks the log wording; in both directions the
                            // new package is downloaded and replaces the lock entry.
                            if (outdatedPackageModel.CurrentVersion > outdatedPackageModel.NewVersion)
                            {
                                ConsoleHelper.LogPackageEvent(outdatedPackageModel.NewPackageModel, EventType.Default, "Downgrading", true);
                            }
                            else
                            {
                                ConsoleHelper.LogPackageEvent(outdatedPackageModel.NewPackageModel, EventType.Default, "Upgrading", true);
                            }
                            await _packageService.DownloadSinglePackage(outdatedPackageModel.NewPackageModel);
                            // The indexer replaces the lock entry, or adds it if the key is
                            // missing.
                            currentLockFileModel.Packages[outdatedPackageModel.PackageKey] = outdatedPackageModel.NewPackageModel;

                            if (currentPackagesFileModel.Require.ContainsKey(outdatedPackageModel.PackageKey))
                            {
                                string currentRequiredSemanticVersion = currentPackagesFileModel.Require[outdatedPackageModel.PackageKey];
                                string newPackageSemanticVersion = outdatedPackageModel.NewPackageModel.SemanticVersion;

                                // The manifest requirement changes only for a required package
                                // whose new model carries a non-empty SemanticVersion different
                                // from the current one; a requirement of 1.0 with a new
                                // SemanticVersion of 2.0 becomes 2.0.
                                if (!string.IsNullOrEmpty(newPackageSemanticVersion) && currentRequiredSemanticVersion != newPackageSemanticVersion)
                                {
                                    currentPackagesFileModel.Require[outdatedPackageModel.PackageKey] = newPackageSemanticVersion;
                                    shouldUpdatePackagesFile = true;
                                }
                            }
                        }
                    }

                    if (packageOperations.PackagesToRemove.Count > 0)
                    {
                        ConsoleHelper.Log($"Removing {packageOperations.PackagesToRemove.Count} packages:", MessageType.Success);
                        foreach (OutdatedPackageModel packageToRemove in packageOperations.PackagesToRemove)
                        {
                            ConsoleHelper.LogPackageEvent(packageToRemove.CurrentPackageModel, EventType.Default, "Removing", true);
                            // Every exception from the disk delete is swallowed, including the
                            // folder check in DeletePackageFromDisk, so the manifest and lock
                            // entries are removed even when the files stay.
                            try
                            {
                                _packageService.DeletePackageFromDisk(packageToRemove.PackageKey);
                            }
                            catch
                            {
                                // ignored since it might be ignored in the json meaning we dont have the files downloaded.
                            }

                            if (currentPackagesFileModel.Require.ContainsKey(packageToRemove.PackageKey))
                            {
                                currentPackagesFileModel.Require.Remove(packageToRemove.PackageKey);
                            }

                            if (currentLockFileModel.Packages.ContainsKey(packageToRemove.PackageKey))
                            {
                                currentLockFileModel.Packages.Remove(packageToRemove.PackageKey);
                                // The manifest is flagged here even when only the lock file
                                // changed. A manifest entry removed above without a matching lock
                                // entry does not set the flag.
                                shouldUpdatePackagesFile = true;
                            }
                        }
                    }

                    // Only installed and updated models are passed on; removed packages are not
                    // included.
                    List<PackageModel> allModifiedPackageModels = [
                        ..packageOperations.PackagesToInstall.Select(p => p.PackageModel),
                        ..packageOperations.PackagesToUpdate.Select(p => p.NewPackageModel),
                    ];

                    PVXExecutableService pvxExecutableService = new();
                    // This runs after every download and delete but before either file is written,
                    // so an exception here leaves the disk changed and both files as they were.
                    await pvxExecutableService.CheckAndPromptRunFiles(allModifiedPackageModels);

                    ConsoleHelper.Log(string.Empty);
                    // The lock file is written on every run that gets this far, while the manifest
                    // is written only when an install, an update or a lock removal set the flag.
                    await _lockFileService.WriteLockFile(currentLockFileModel);

                    if (shouldUpdatePackagesFile)
                    {
                        await _packageFileService.WritePackagesFile(currentPackagesFileModel);
                    }

                    // The count covers installs and updates only, not removes.
                    ConsoleHelper.Log($"Finished operations for {packageOperations.PackagesToInstall.Count + packageOperations.PackagesToUpdate.Count} packages.", MessageType.Success);
                }
                else
                {
                    responseModel.VersionConflictsResponseModel = versionConflictsResponseModel;
                    return responseModel;
                }
            }
            else
            {
                ConsoleHelper.Log("Nothing to update, remove or install.", MessageType.Success);
            }
            // On success and on the nothing-to-do path the response is returned without any
            // conflict data set.
            return responseModel;
        }
    }
}
