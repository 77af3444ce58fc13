/*
 * Result of a version-conflict check: a flag, the names of the conflicting packages, and the
 * potential lock and packages models, all non-null from the start.
 */
using MelleNia.Models.Files;

namespace MelleNia.Models.Responses.Methods;

public class CheckVersionConflictsResponseModel
{
    public bool HasConflicts { get; set; }
    public PackagesLockModel PotentialPackageLockModel { get; set; }  = new PackagesLockModel();
    public PackagesModel PotentialPackagesModel { get; set; }  = new PackagesModel();
    public HashSet<string> ConflictingPackages { get; set; } = new HashSet<string>();
}
