/*
 * Ends the stored session through AuthenticationService, doing no API or update check first.
 */
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models;
using MelleNia.Services;

namespace MelleNia.Commands
{
    [CommandMetadata(
        Name = "logout",
        Description = "Log out of your pxpm account.",
        Usage = "logout",
        Examples = new string[] { "logout" }
    )]
    public class LogoutCommand : BaseCommand
    {
        public LogoutCommand(string[] args) : base(args)
        {
        }

        public async override Task Handle()
        {
            UserSessionData? currentSessionData = SessionStorageService.LoadSession();

            // With no stored session, it warns and returns without calling Logout.
            if (currentSessionData == null)
            {
                ConsoleHelper.Log("You are not currently logged in.", MessageType.Warning);
                return;
            }
            await AuthenticationService.Logout();
            ConsoleHelper.Log("You have been successfully logged out.", MessageType.Success);
        }
    }
}
