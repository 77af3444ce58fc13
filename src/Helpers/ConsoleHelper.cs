using MelleNia.Models.Files;
using MelleNia.Models.PackageOperations;

namespace MelleNia.Helpers;

/// <summary>
/// Coloured console output. Callers rely on the colours being reset after each write.
/// </summary>
public static class ConsoleHelper
{
    #region Class methods

    /// <summary>
    /// Method that logs general package comments
    /// </summary>
    /// <param name="message">Message to send to console.</param>
    /// <param name="messageType">Message type, changes console color.</param>
    /// <param name="singleLine">Single on new line or multiple.</param>
    /// <param name="consoleLogArgs"></param>
    public static void Log(string message, MessageType messageType = MessageType.Default,
        bool singleLine = false, params object[] consoleLogArgs)
    {
        // change console color based on message type
        var color = ConsoleColor.Black;
        // An unlisted message type leaves the colour black.
        switch (messageType)
        {
            case MessageType.Default:
                color = ConsoleColor.White;
                break;

            case MessageType.Warning:
                color = ConsoleColor.DarkYellow;
                break;

            case MessageType.Error:
                color = ConsoleColor.Red;
                break;

            case MessageType.Success:
                color = ConsoleColor.Green;
                break;
        }

        Console.ForegroundColor = color;

        if (!singleLine)
            Console.WriteLine(message, consoleLogArgs);
        else
            Console.Write(message, consoleLogArgs);


        // Resets to gray instead of the user's original colour.
        Console.ForegroundColor = ConsoleColor.Gray;
    }

    /// <summary>
    /// Method that logs a message for a sought after package.
    /// </summary>
    /// <param name="logVersion"></param>
    /// <param name="currentPackageModel">Package model of currently discussed package.</param>
    /// <param name="eventType"></param>
    /// <param name="eventMessage"></param>
    public static void LogPackageEvent(PackageModel currentPackageModel,
        EventType eventType = EventType.Default, string eventMessage = "", bool logVersion = true)
    {
        // default pre-message symbol
        Console.ForegroundColor = ConsoleColor.White;
        // The foreground colour set by this method is not reset afterwards, so the next write
        // keeps the last colour used.
        Console.Write(" - ");

        // change color based on event type
        switch (eventType)
        {
            case EventType.Default:
                Console.BackgroundColor = ConsoleColor.Black;
                break;

            case EventType.Warning:
                Console.BackgroundColor = ConsoleColor.Red;
                break;
        }

        // print event message
        Console.Write(eventMessage);

        // reset console colors
        Console.BackgroundColor = ConsoleColor.Black;
        Console.Write(": ");

        // package name coloring
        Console.ForegroundColor = ConsoleColor.Green;
        Console.Write(PackageHelper.GetPackageKey(currentPackageModel) + " ");

        if (logVersion)
        {
            // left bracket coloring
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write("(");

            // package version coloring
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Write($"v{currentPackageModel.Version}");

            // right bracket coloring
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write(")");
        }

        // go to next line for next log
        Console.Write("\n");
    }

    /// <summary>
    /// Method that logs detected package operations.
    /// </summary>
    /// <param name="packageOperations"></param>
    public static void LogPackageOperations(PackageOperationModel packageOperations)
    {
        var numberOfInstalls = packageOperations.PackagesToInstall.Count;
        var numberOfUpdates = packageOperations.PackagesToUpdate.Count;
        var numberOfRemovals = packageOperations.PackagesToRemove.Count;

        Log(
            $"{numberOfRemovals} removals, {numberOfInstalls} installs, {numberOfUpdates} updates.",
            MessageType.Success);

        // print installs
        foreach (var installPackage in packageOperations.PackagesToInstall)
        {
            LogPackageInfo("+ ", installPackage.PackageKey, $"v{installPackage.Version}");
        }

        // print updates
        foreach (var updatePackage in packageOperations.PackagesToUpdate)
        {
            LogPackageInfo("~ ", updatePackage.PackageKey, $"v{updatePackage.CurrentVersion} => v{updatePackage.NewVersion}");
        }

        // print removals
        foreach (var removalPackage in packageOperations.PackagesToRemove)
        {
            LogPackageInfo("- ", removalPackage.PackageKey, $"v{removalPackage.CurrentVersion}");
        }

        Console.WriteLine();
        return;

        // A local function keeps the "prefix key (version)" layout the same for all three lists.
        static void LogPackageInfo(string prefix, string packageKey, string version)
        {
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write(prefix);
            Console.ForegroundColor = ConsoleColor.Green;
            Console.Write(packageKey);
            Console.ForegroundColor = ConsoleColor.White;
            Console.Write(" (");
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Write(version);
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine(")");
        }
    }

    /// <summary>
    /// Method that logs lines to console if an update is available.
    /// </summary>
    /// <param name="currentVersion"></param>
    /// <param name="newVersion"></param>
    public static void LogSelfUpdate(Version currentVersion, Version newVersion)
    {
        // decorative element
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.WriteLine("============================================");

        Console.ForegroundColor = ConsoleColor.White;
        Console.BackgroundColor = ConsoleColor.Blue;
        Console.ForegroundColor = ConsoleColor.White;
        Console.Write("     New pxpm Update Available       ");
        Console.ResetColor();
        Console.WriteLine("");

        // print current and new versions with padding
        Console.WriteLine($"Current Version:   v{currentVersion}");
        Console.WriteLine($"New Version:       v{newVersion}");
        Console.WriteLine();

        // Display/log update command
        Console.ForegroundColor = ConsoleColor.Green;
        Console.WriteLine("To update, run the following command:");
        Console.ForegroundColor = ConsoleColor.White;
        // Suggests sudo except on Windows, because updating outside Windows needs elevated rights.
        Console.WriteLine((OSHelper.GetOperatingSystem() == OSName.Windows ? "  " : "  sudo ") + "pxpm update-self");
        Console.WriteLine();
        Console.ForegroundColor = ConsoleColor.White;

        // Disclaimer
        Console.WriteLine("Disclaimer: We recommend updating");
        Console.WriteLine("for improved functionality and security.");

        // decorative element
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.WriteLine("============================================");
        Console.WriteLine();

        // reset console colors
        Console.ResetColor();
    }

    /// <summary>
    /// Method that logs warning about packages with run.pvx files.
    /// </summary>
    /// <param name="packagesWithRunFile"></param>
    public static void LogDetectedRunFiles(List<PackageModel> packagesWithRunFile)
    {
        // decorative element
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.WriteLine("============================================");
        Console.ResetColor();
        
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine("The following package(s) have 'run.pvx' files requiring execution:");
        Console.ResetColor();
        foreach(var p in packagesWithRunFile)
        {
            Console.WriteLine($" - {PackageHelper.GetPackageKey(p)} (v{p.Version})");
        }
        
        // decorative element
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.WriteLine("============================================");
        Console.WriteLine();

        // reset console colors
        Console.ResetColor();
    }

    /// <summary>
    /// Method that reads string input hidden from the user.
    /// </summary>
    /// <param name="prompt"></param>
    /// <returns></returns>
    public static string AskForPassword(string prompt)
    {
        Log(prompt, singleLine:true);

        var input = "";
        Console.ForegroundColor = ConsoleColor.DarkCyan;
        while (true)
        {
            // Passing true stops the key from echoing, so the secret is never shown.
            var key = Console.ReadKey(true);

            if (key.Key == ConsoleKey.Enter)
                break;
            
            if (key.Key == ConsoleKey.Backspace)
            {
                if (input.Length > 0)
                {
                    input = input.Substring(0, input.Length - 1);
                    // Backspace, space, backspace erases the last asterisk on screen.
                    Console.Write("\b \b");
                }
            }
            else
            {
                // Every other key, control keys included, is appended to the input and shown as an
                // asterisk.
                input += key.KeyChar;
                Console.Write("*");
            }
        }

        Console.WriteLine();
        return input;
    }

    /// <summary>
    /// Method that reads a string input from the user.
    /// </summary>
    /// <param name="prompt"></param>
    /// <returns></returns>
    public static string AskForInput(string prompt)
    {
        Log(prompt, singleLine:true);
        
        Console.ForegroundColor = ConsoleColor.DarkCyan;
        // ReadLine returns null at end of input, which becomes an empty string here.
        var input = Console.ReadLine() ?? string.Empty;

        return input;
    }

    #endregion
}
