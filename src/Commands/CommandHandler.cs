/*
 * Entry dispatcher for the command line. It splits the arguments into a command word and flags.
 * When no command is given, it answers a global flag; otherwise it resolves any alias, builds the
 * matching command class and awaits its Handle. Unknown commands and flags surface as exceptions
 * for the caller to report.
 */
using MelleNia.Helpers;
using MelleNia.Models;
namespace MelleNia.Commands;

public class CommandHandler
{
    public async Task Handle(string[] args)
    {
        // This case is handled on the IO side, but just incase it falls through.
        if (args.Length == 0)
        {
            throw new Exceptions.CommandNoParametersException();
        }

        // Parse and categorize arguments and flags
        var (command, flags) = CommandHelper.ParseArgs(args);

        // Process flags and arguments
        if (command.Length <= 0 && flags.Count >= 1)
        {
            // Only the first flag is honoured here; for example, "--version --foo" prints the
            // version and ignores "--foo".
            HandleGlobalFlag(flags[0]);
        }
        else
        {
            // Remove flags from args
            args = args.Where(arg => !arg.StartsWith("--")).ToArray();
            // The arguments passed on exclude anything starting with "--" and the parsed flags
            // travel separately, so a command never finds a flag among its parameters.
            await HandleCommands(command, args, flags);
        }
    }

    /// <summary>
    /// Aliases are looked up by lower-cased name. When no alias matches, the command string is
    /// compared with the constants exactly as typed.
    /// </summary>
    private async Task HandleCommands(string command, string[] args, List<Flag> flags)
    {
        // Validate alias for command
        if(Constants.COMMANDS.Aliases.TryGetValue(command.ToLower(), out string? commandAlias))
        {
            command = commandAlias;
        }
        
        switch (command)
        {
            // Only init and install receive the parsed flags; the other commands are built from
            // positional arguments alone.
            case Constants.COMMANDS.INIT:
                await new InitCommand(args, flags).Handle();
                break;
            case Constants.COMMANDS.INSTALL:
                await new InstallCommand(args, flags).Handle();
                break;
            case Constants.COMMANDS.REMOVE: 
                await new RemoveCommand(args).Handle();
                break;
            case Constants.COMMANDS.UPDATE:
                await new UpdateCommand(args).Handle();
                break;
            case Constants.COMMANDS.HELP:
                await new HelpCommand(args).Handle();
                break;
            case Constants.COMMANDS.UPDATE_SELF:
                await new UpdateSelfCommand(args).Handle();
                break;
            case Constants.COMMANDS.LOGIN:
                await new LoginCommand(args).Handle();
                break;
            case Constants.COMMANDS.LOGOUT:
                await new LogoutCommand(args).Handle();
                break;
            case Constants.COMMANDS.SET_EXECUTABLE_PATH:
                await new ExecutablePathCommand(args).Handle();
                break;
            default:
                throw new Exceptions.CommandNotFoundException($"Command \"{command}\" not found.", new Exception());
        }
    }

    /// <summary>
    /// Flag names are lower-cased first, so "--Version" and "--V" also print the version; any other
    /// flag throws FlagNotFoundException.
    /// </summary>
    private void HandleGlobalFlag(Flag flag)
    {
        switch (flag.Name.ToLower())
        {
            case "--version":
            case "--v":
                Version? version = SelfUpdateHelper.GetCurrentAppVersion();
                ConsoleHelper.Log($"pxpm v{version.Major}.{version.Minor}.{version.Build} (cli)");
                break;
            default:
                throw new Exceptions.FlagNotFoundException($"Flag \"{flag.Name}\" not recognized.", new Exception());
        }
    }
}
