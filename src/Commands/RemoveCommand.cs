/*
 * Removes one package from the project by the key given as the second parameter. Checks run in
 * order: the parameter is present, then not blank, then the packages file is initialized. Each
 * failed check throws. Entries after the second are ignored, and no API or update check is made.
 */
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models;

namespace MelleNia.Commands
{
    [CommandMetadata(
        Name = "remove",
        Description = "Remove a package from the project.",
        Usage = "remove [package_name]",
        Examples = new string[] { "remove mypackage", "remove anotherpackage" }
    )]
    public class RemoveCommand : BaseCommand
    {
        public RemoveCommand(string[] args) : base(args)
        {
        }

        public async override Task Handle()
        {
            string packageKey = string.Empty;
            if (parameters.Length >= 2)
            {
                packageKey = parameters[1];
                if (!string.IsNullOrWhiteSpace(packageKey))
                {
                    if (PackageHelper.IsInitialized())
                    {
                        await packageManager.RemovePackage(packageKey);
                    }
                    else
                    {
                        throw new PackagesFileNotInitializedException();
                    }
                }
                else
                {
                    // Both parameter errors throw CommandNoParametersException, with a new, empty
                    // Exception as the inner error.
                    throw new Exceptions.CommandNoParametersException("Package parameter was empty.", new Exception());
                }
            }
            else
            {
                throw new Exceptions.CommandNoParametersException("Missing package parameter.", new Exception());
            }
        }
    }
}
