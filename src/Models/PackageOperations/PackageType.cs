/*
 * Separates a Package entry from a Dependency entry.
 */
using MelleNia.Models.Files;

namespace MelleNia.Models.PackageOperations
{
    public enum PackageType
    {
        Package,
        Dependency
    }
}
