/*
 * Checks a candidate lock model for version conflicts. For each dependency, it gathers every
 * npm-style version range that any locked package requires. It then tests the dependency's locked
 * version against each range and records every range it fails.
 */
using MelleNia.Models.Files;
using Semver;
using MelleNia.Models.Responses.Methods;

namespace MelleNia.Helpers;

public static class VersionHelper
{
    public static CheckVersionConflictsResponseModel CheckForUpdateVersionConflicts(PackagesLockModel potentialNewPackageLockModel)
    {
        var response = new CheckVersionConflictsResponseModel();
        var packageListWithVersions = new Dictionary<string, List<SemVersionRange>>();
        foreach(KeyValuePair<string, PackageModel> packageKeyValuePair in potentialNewPackageLockModel.Packages)
        {
            var packageModel = packageKeyValuePair.Value;
            if (packageModel.Require.Count <= 0) continue;

            foreach (KeyValuePair<string, string> dependency in packageModel.Require)
            {
                var dependencyKey = dependency.Key;
                // Ranges use npm syntax, such as "^1.2.0" or "~1.3.0"; range text that cannot be
                // parsed throws here.
                var dependencyVersionRange = SemVersionRange.ParseNpm(dependency.Value);
                if (packageListWithVersions.ContainsKey(dependencyKey))
                {
                    packageListWithVersions[dependencyKey].Add(dependencyVersionRange);
                }
                else
                {
                    packageListWithVersions.Add(dependencyKey, new List<SemVersionRange>()
                    {
                        dependencyVersionRange
                    });
                }
            }
        }

        foreach (KeyValuePair<string, List<SemVersionRange>> packageWithVersion in packageListWithVersions)
        {
            var packageKey = packageWithVersion.Key;
            // Each required dependency is looked up in this same lock model's Packages, so it must
            // be present there. Its version is parsed leniently with SemVersionStyles.Any. For
            // example, with ranges ^1.2.0 and ~1.3.0 and locked version 1.4.0, the first range
            // holds, the second fails, and the key is flagged.
            var semanticVersion = SemVersion.Parse(potentialNewPackageLockModel.Packages[packageKey].Version.ToString(), SemVersionStyles.Any);
            foreach (var versionRange in packageWithVersion.Value)
            {
                if (!semanticVersion.Satisfies(versionRange))
                {
                    response.HasConflicts = true;
                    // A package is added once for each range it fails, so the list can repeat a
                    // key.
                    response.ConflictingPackages.Add(packageKey);
                }
            }
        }

        return response;
    }
}
