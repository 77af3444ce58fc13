/*
 * Updates the tool itself by downloading a separate updater program and launching it, or telling
 * the user how to launch it. The steps run in a fixed order: API access, admin rights, then the
 * version check, and each one can stop the command. The updater is expected in the application's
 * base directory, under a name chosen per operating system.
 */
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models;
using System.Diagnostics;

namespace MelleNia.Commands
{
    [CommandMetadata(
        Name = "update-self",
        Description = "Update the package manager to the latest available version.",
        Usage = "update-self",
        Examples = new string[] { "update-self", "self-update" }
    )]
    public class UpdateSelfCommand : BaseCommand
    {
        public UpdateSelfCommand(string[] args) : base(args)
        {
        }

        public async override Task Handle()
        {
            var canAccessApi = await CommandHelper.CanAccessAPI();

            if (canAccessApi == false)
            {
                throw new NoApiAccessException();
            }

            var isUserAdmin = OSHelper.IsUserAdmin();
            if (isUserAdmin == false)
            {
                throw new NoAdminPermissionsException();
            }

            // With false, the check result decides the path: when no update is needed, the command
            // logs this and returns before any download.
            bool needsUpdate = await SelfUpdateHelper.CheckForUpdate(false);
            if (!needsUpdate)
            {
                ConsoleHelper.Log("You are already running the latest version.", MessageType.Default);
                return;
            }
            var currentOs = OSHelper.GetOperatingSystem();
            try
            {
                ConsoleHelper.Log("Downloading latest updater:", MessageType.Default);
                await SelfUpdateHelper.DownloadLatestUpdater(currentOs);
            }
            catch (Exception ex)
            {
                ConsoleHelper.Log("Something went wrong during updater download, message: " + ex.Message, MessageType.Error);
            }

            ConsoleHelper.Log("\n", MessageType.Default);

            // Only Windows uses "updater.exe"; Linux and OSX both look for "updater".
            string updaterFileName = currentOs == OSName.Windows ? "updater.exe" : "updater";
            string updaterFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, updaterFileName);
            if (!File.Exists(updaterFilePath))
            {
                ConsoleHelper.Log("Updater executable not found.", MessageType.Error);
                return;
            }
            
            // Outside Windows, the command prints a chmod-and-run line for the user instead of
            // starting the file itself.
            if (currentOs != OSName.Windows)
            {
                ConsoleHelper.Log("Please run the following command to complete the update:", MessageType.Success);
                ConsoleHelper.Log("chmod +x " + updaterFilePath + " && " + updaterFilePath, MessageType.Default);
            }
            else
            {
                ConsoleHelper.Log("Running updater...", MessageType.Default);
                // On Windows the updater is started through the shell, and Handle returns without
                // waiting for it to exit.
                Process.Start(new ProcessStartInfo
                {
                    FileName = updaterFilePath,
                    UseShellExecute = true
                });
            }
        }
    }
}
