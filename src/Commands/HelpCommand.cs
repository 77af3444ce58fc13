/*
 * Help command. Given a command name, it prints that command's description, usage and examples
 * from its metadata attribute. Without one, it lists the name and description of every command
 * that reflection finds.
 */
using MelleNia.Helpers;
using MelleNia.Models;

namespace MelleNia.Commands;

[CommandMetadata(
    Name = "help",
    Description = "Get help for a specific command or list all available commands.",
    Usage = "help [command]",
    Examples = new string[]
    {
        "help",
        "help install",
        "help update",
    })]
public class HelpCommand : BaseCommand
{
    public HelpCommand(string[] args) : base(args)
    {
    }

    public override Task Handle()
    {
        // parameters[1] is taken as the command to describe. With fewer than two parameters the
        // full list is shown, and a name without matching metadata throws
        // CommandNotFoundException.
        if (parameters.Length >= 2)
        {
            var specificCommand = parameters[1];
            var commandMetadata = GetCommandMetadataByMetadataName(specificCommand);
            if (!commandMetadata.IsEmpty())
            {
                DisplayCommandHelp(commandMetadata);
            }
            else
            {
                throw new Exceptions.CommandNotFoundException($"Command \"{specificCommand}\" not found.", new Exception());
            }
        }
        else
        {
            DisplayAvailableCommands();
        }

        // All the work is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }

    public void DisplayCommandHelp(CommandMetadataAttribute commandMetadata)
    {
        ConsoleHelper.Log("Description:", MessageType.Success);
        ConsoleHelper.Log("  " + commandMetadata.Description);

        ConsoleHelper.Log("Usage:", MessageType.Success);
        ConsoleHelper.Log("  " + commandMetadata.Usage);

        // The Examples heading is skipped entirely when the attribute has no examples.
        if (commandMetadata.Examples.Length > 0)
        {
            ConsoleHelper.Log("Examples:", MessageType.Success);
            foreach (string example in commandMetadata.Examples)
            {
                ConsoleHelper.Log("  " + example);
            }
        }
    }

    public void DisplayAvailableCommands()
    {
        List<Type> commandTypes = GetAllCommands();

        ConsoleHelper.Log("Available commands:", MessageType.Success);
        foreach (Type commandType in commandTypes)
        {
            var commandMetadata = GetCommandMetadata(commandType);
            // Each entry prints the name, then the description, which ends with its own newline.
            ConsoleHelper.Log("  " + commandMetadata.Name + ": ", MessageType.Success, true);
            ConsoleHelper.Log(commandMetadata.Description + "\n", MessageType.Default, true);
        }
    }
}
