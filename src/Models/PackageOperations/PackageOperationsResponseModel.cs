/*
 * Wraps a version-conflict check result, which starts empty instead of null.
 */
using MelleNia.Models.Responses.Methods;

namespace MelleNia.Models.PackageOperations;

public class PackageOperationsResponseModel
{
    public CheckVersionConflictsResponseModel VersionConflictsResponseModel { get; set; } = new CheckVersionConflictsResponseModel();
}
