/*
 * Runs the executable-path wizard, but first requires the API to be reachable and announces any
 * newer version of the tool.
 */
using MelleNia.Helpers;
using MelleNia.Models;
using MelleNia.Services;

namespace MelleNia.Commands;

[CommandMetadata(
    Name = "set-executable-path",
    Description = "Starts a wizard that helps you set the path to your PVX executable.",
    Usage = "set-executable-path",
    Examples = new string[]
    {
        "set-executable-path"
    })]
public class ExecutablePathCommand : BaseCommand
{
    private PVXExecutableService executableService;
    public ExecutablePathCommand(string[] args) : base(args)
    {
        executableService = new PVXExecutableService();
    }

    public override async Task Handle()
    {
        // If the API check fails, this throws before the update check or the wizard runs.
        bool isApiAccessible = await CommandHelper.CanAccessAPI();
        if (!isApiAccessible)
        {
            throw new Exceptions.NoApiAccessException();
        }

        // Passing true prints the self-update notice when a newer version exists. The result is
        // ignored, so the wizard runs either way.
        await SelfUpdateHelper.CheckForUpdate(true);
        await executableService.SetExecutablePathWizard();
    }
}
