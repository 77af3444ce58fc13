/*
 * Contract for the project's packages file: creating it with the given fields, writing a whole
 * model and removing one package by key.
 */
using MelleNia.Models.Files;
using System.Text.Json;

namespace MelleNia.Services
{
    public interface IPackageFileService
    {
        Task InitializePackagesFile(string packageName = "", string packageAuthor = "", string packageDescription = "", string initialPackageVersion = "1.0.0");
        Task WritePackagesFile(PackagesModel newPackagesModel);
        Task RemovePackage(string packageKey);
    }
}
