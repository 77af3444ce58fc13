/*
 * Updates packages after confirming API access and running the self-update check. With no package
 * arguments, it updates everything through Update(). With arguments, it checks the second
 * parameter and that the packages file exists, then builds a name-to-version map and passes it to
 * UpdateRequestedPackages.
 */
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models;

namespace MelleNia.Commands
{
    [CommandMetadata(
        Name = "update",
        Description = "Update a package to the latest version (in semantic range) or update all packages.",
        Usage = "update [package_name]@[package_version]",
        Examples = new string[] { "update", "update mypackage@1.0.0", "update anotherpackage@latest" }
    )]
    public class UpdateCommand : BaseCommand
    {
        public UpdateCommand(string[] args) : base(args)
        {
        }

        public async override Task Handle()
        {
            var canAccessApi = await CommandHelper.CanAccessAPI();

            if (canAccessApi == false)
            {
                throw new NoApiAccessException();
            }

            await SelfUpdateHelper.CheckForUpdate(true);

            if (parameters.Length >= 2)
            {
                // Only the first package argument is tested for blankness here. Later empty
                // entries are skipped in the loop instead of causing an error.
                if (!string.IsNullOrWhiteSpace(parameters[1]))
                {
                    // The initialization check applies only to targeted updates; a bare "update"
                    // reaches Update() without it.
                    if (PackageHelper.IsInitialized())
                    {
                        Dictionary<string, string> packagesDictionary = new Dictionary<string, string>();

                        for (int i = 1; i < parameters.Length; i++)
                        {
                            string package = parameters[i];

                            if (!string.IsNullOrEmpty(package))
                            {
                                string packageName = CommandHelper.ParsePackageNameString(package);
                                string packageVersion = CommandHelper.ParsePackageVersionString(package);

                                if (!packagesDictionary.ContainsKey(packageName))
                                {
                                    packagesDictionary.Add(packageName, packageVersion);
                                }
                            }
                        }
                        await packageManager.UpdateRequestedPackages(packagesDictionary);
                    }
                    else
                    {
                        throw new PackagesFileNotInitializedException();
                    }
                }
                else
                {
                    throw new CommandNoParametersException("Package parameter was empty.", new Exception());
                }
            }
            else
            {
                await packageManager.Update();
            }
        }
    }
}
