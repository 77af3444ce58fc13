/*
 * Logs the user in to the registry after checking API access and running the self-update check. If
 * a session is already stored, the user must confirm before it is replaced. Empty credentials stop
 * the command with an exception. Login failures, whether a false result or a thrown error, are
 * only reported.
 */
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models;
using MelleNia.Services;

namespace MelleNia.Commands
{
    [CommandMetadata(
        Name = "login",
        Description = "Login to your pxpm account.",
        Usage = "login",
        Examples = new string[] { "login" }
    )]
    public class LoginCommand : BaseCommand
    {
        public LoginCommand(string[] args) : base(args)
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

            UserSessionData? currentSessionData = SessionStorageService.LoadSession();

            // Only "y", in any case, goes on to a new login. Any other answer returns and leaves
            // the stored session as it was.
            if (currentSessionData != null)
            {
                ConsoleHelper.Log("You are currently already logged in as: " + currentSessionData.Email, MessageType.Warning);

                string proceedAnswerStr = ConsoleHelper.AskForInput("Do you want to continue and log in as a different user? (y/n): ");

                if (!proceedAnswerStr.Equals("y", StringComparison.OrdinalIgnoreCase))
                {
                    ConsoleHelper.Log("Login cancelled.", MessageType.Error);
                    return;
                }
            }

            ConsoleHelper.Log("Please enter your login details.", MessageType.Default);

            string email = ConsoleHelper.AskForInput("Email: ");

            // A whitespace-only email or password counts as empty and throws before any call to
            // the authentication service.
            if (string.IsNullOrWhiteSpace(email))
            {
                throw new Exception("Email cannot be empty.");
            }
            string password = ConsoleHelper.AskForPassword("Password: ");

            if (string.IsNullOrWhiteSpace(password))
            {
                throw new Exception("Password cannot be empty.");
            }

            // A false result and an exception both end in an error message, not a rethrow, so a
            // failed login still lets the command finish normally.
            try
            {
                var success = await AuthenticationService.Login(email, password);
                if (success)
                {
                    ConsoleHelper.Log("Successfully logged in as: " + email, MessageType.Success);
                }
                else
                {
                    ConsoleHelper.Log("Login failed, check your credentials and try again.", MessageType.Error);
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.Log("Login failed: " + ex.Message, MessageType.Error);
            }
        }
    }
}
