/*
 * Creates and rewrites the project's packages file. InitializePackagesFile writes a fresh model
 * from the given fields, replacing any existing file, while RemovePackage loads the current file,
 * drops one entry from Require and saves the result through WritePackagesFile.
 */
using MelleNia.Helpers;
using MelleNia.Models.Files;
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using static MelleNia.Helpers.ConsoleHelper;
using static MelleNia.Helpers.PackageHelper;

namespace MelleNia.Services
{
    public class PackageFileService : IPackageFileService
    {
        public async Task InitializePackagesFile(
            string packageName = "", string packageAuthor = "",
            string packageDescription = "", string initialPackageVersion = "1.0.0"
        )
        {
            // new Version throws for any string that is not in "major.minor[.build[.revision]]"
            // form. This happens before the try block, so that error is not wrapped. For example,
            // "1.0" parses but "" does not.
            var packagesModel = new PackagesModel()
            {
                Name = packageName,
                Author = packageAuthor,
                Description = packageDescription,
                Version = new Version(initialPackageVersion)
            };

            string jsonString = JsonSerializer.Serialize(
                packagesModel,
                new JsonSerializerOptions { WriteIndented = true }
            );

            // IOException maps to PackagesFileIOException and any other write failure to
            // PackagesFileCreationException; the success message is logged only after the write
            // completes.
            try
            {
                await File.WriteAllTextAsync(Constants.PACKAGES_FILE_NAME, jsonString);
            }
            catch (IOException ioException)
            {
                throw new Exceptions.PackagesFileIOException("Error occurred while writing the packages file.", ioException);
            }
            catch (Exception ex)
            {
                throw new Exceptions.PackagesFileCreationException("Error occurred during packages file creation.", ex);
            }

            MelleNia.Helpers.ConsoleHelper.Log("Initialized and created package file.", MessageType.Success);
        }

        public async Task WritePackagesFile(PackagesModel newPackagesModel)
        {
            try
            {
                // The relaxed encoder leaves characters such as non-ASCII letters, '+' or '&'
                // unescaped so the file stays readable; quotes and backslashes are still escaped
                // as JSON requires.
                string jsonContent = JsonSerializer.Serialize(
                    newPackagesModel,
                    new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }
                );
                await File.WriteAllTextAsync(Constants.PACKAGES_FILE_NAME, jsonContent);
                MelleNia.Helpers.ConsoleHelper.Log("Updated packages file.", MessageType.Success);
            }
            catch (Exception ex)
            {
                // Every failure here, serialization included, surfaces as
                // PackagesFileUpdateException with the cause kept as InnerException.
                throw new Exceptions.PackagesFileUpdateException(
                    "Failed to update the packages file.",
                    ex
                );
            }
        }

        public async Task RemovePackage(string packageKey)
        {
            PackagesModel? packagesModel = await ParseCurrentPackagesFile();

            // Removing an absent key changes nothing, but the file is still rewritten.
            if (packagesModel.Require.ContainsKey(packageKey))
            {
                packagesModel.Require.Remove(packageKey);
            }

            await WritePackagesFile(packagesModel);
        }
    }
}
