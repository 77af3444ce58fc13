/*
 * Installs packages after confirming the API can be reached and running the self-update check.
 * With package arguments, it collects them into a name-to-version map and installs just those.
 * Without arguments, it asks the package manager to install from the project's existing list.
 */
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models;

namespace MelleNia.Commands
{
    [CommandMetadata(
        Name = "install",
        Description = "Install a single, list or existing list of package(s).",
        Usage = "install [package_name]@[package_version]",
        Examples = new string[] 
        { 
            "install", "install mypackage@1.0.0", 
            "install anotherpackage@*", 
            "install packageX@^2.1.0",
            "install packageY",
            "install package1@1.2.3 package2@latest package3@^2.0.0" 
        }
    )]
    public class InstallCommand : BaseCommand
    {
        public InstallCommand(string[] args, List<Flag> flags) : base(args, flags)
        {
        }

        public async override Task Handle()
        {
            // The API check comes first and throws before the update check or any install work
            // starts.
            var canAccessApi = await CommandHelper.CanAccessAPI();

            if (canAccessApi == false)
            {
                throw new NoApiAccessException();
            }

            await SelfUpdateHelper.CheckForUpdate(true);

            // The loop below starts at index 1 and skips index 0, so a call with fewer than two
            // entries falls back to Install().
            if (parameters.Length >= 2)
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
                // The response model returned by InstallNewPackages is not used here.
                await packageManager.InstallNewPackages(packagesDictionary);
            }
            else
            {
                await packageManager.Install();
            }
        }
    }
}
