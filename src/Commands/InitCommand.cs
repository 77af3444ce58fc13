/*
 * Runs the interactive setup that creates a new package.json, refusing to run when one already
 * exists. Handle first runs the self-update check and reads the flags. It then either writes a
 * default file straight away under --skip, or asks in turn for name, author, description and
 * version before writing the file. Only after the file exists does it offer to add the example
 * readme and changelog. IsValidProjectName is the rule that non-blank names must pass.
 */
using System;
using System.Text.RegularExpressions;
using MelleNia.Exceptions;
using MelleNia.Helpers;
using MelleNia.Models;

namespace MelleNia.Commands
{
    [CommandMetadata(
        Name = "init",
        Description = "Initialize a new package file.",
        Usage = "init",
        Examples = new string[] { "init" }
    )]
    public class InitCommand : BaseCommand
    {
        public InitCommand(string[] args, List<Flag> flags) : base(args, flags)
        {
        }

        public async override Task Handle()
        {
            // The update check runs before the existing-file test, so it happens even when the
            // command then throws.
            await SelfUpdateHelper.CheckForUpdate(true);

            bool skip = false;
            // Any flag named exactly "--skip" turns off the prompts; the match is case-sensitive,
            // and repeating the flag changes nothing.
            foreach (Flag flag in flags)
            {
                if (flag.Name == "--skip")
                {
                    skip = true;
                }
            }

            // An existing packages file is never overwritten; that case goes straight to the throw
            // at the end.
            if (PackageHelper.PackagesFileExists() == false)
            {
                if (skip)
                {
                    ConsoleHelper.Log("Skipping config generator.", MessageType.Warning);
                    // The skip path writes empty name, author and description with version
                    // "1.0.0", and returns before the readme and changelog questions.
                    await packageManager.InitPackageFile("", "", "", "1.0.0");
                    return;
                }
                const int MAX_DESCRIPTION_LENGTH = 100;

                ConsoleHelper.Log("Welcome to the pxpm config generator.", MessageType.Success);
                ConsoleHelper.Log("This command will guide you through creating your package.json config.", MessageType.Success);
                ConsoleHelper.Log("");

                string packageName = ConsoleHelper.AskForInput("Project name (ex: my-project): ");
                // A blank name is stored as empty, but once a non-blank name is given, the loop
                // below keeps asking until one passes, and blank answers no longer pass. For
                // example "My-Project" is rejected for its capital letters and "my-project" is
                // accepted.
                if (string.IsNullOrWhiteSpace(packageName))
                {
                    packageName = string.Empty;
                }
                else
                {
                    while (!IsValidProjectName(packageName))
                    {
                        ConsoleHelper.Log("Please provide a valid project name.", MessageType.Error);
                        packageName = ConsoleHelper.AskForInput("Project name: ");
                    }
                }

                string packageAuthor = ConsoleHelper.AskForInput("Project author (ex: jacksparrow): ");
                if (string.IsNullOrWhiteSpace(packageAuthor))
                {
                    packageAuthor = string.Empty;
                }

                // The description may be left empty, and an answer of exactly 100 characters is
                // still accepted.
                string packageDescription = ConsoleHelper.AskForInput($"Project description (optional, max {MAX_DESCRIPTION_LENGTH} characters): ");
                // Asks again while the answer is over 100 characters.
                while (packageDescription.Length > MAX_DESCRIPTION_LENGTH)
                {
                    ConsoleHelper.Log($"Description is too long (max {MAX_DESCRIPTION_LENGTH} characters).", MessageType.Error);
                    packageDescription = ConsoleHelper.AskForInput($"Project description (max {MAX_DESCRIPTION_LENGTH} characters): ");
                }

                string packageVersionStr = ConsoleHelper.AskForInput("Initial project version (optional, default is 1.0.0): ");
                Version packageVersion = new Version(1, 0, 0);
                // Version.TryParse needs two to four numeric parts. "2.1" is kept and written as
                // "2.1", not "2.1.0", while "v1.0" or "1.0.0-beta" fail and leave the default
                // 1.0.0.
                if (!string.IsNullOrWhiteSpace(packageVersionStr))
                {
                    if (Version.TryParse(packageVersionStr, out var parsedVersion))
                    {
                        packageVersion = parsedVersion;
                    }
                    else
                    {
                        ConsoleHelper.Log("Invalid version format. Using default version 1.0.0.", MessageType.Error);
                    }
                }

                // The file is written before the optional extras, so declining both still leaves a
                // complete package.json.
                await packageManager.InitPackageFile(packageName, packageAuthor, packageDescription, packageVersion.ToString());
                ConsoleHelper.Log("Created package.json file.", MessageType.Success);
                string createReadme = ConsoleHelper.AskForInput("Do you want to create a readme.md file? (y/n): ");
                // Only "y" or "Y" counts as yes; "yes" or an empty answer skips the file.
                if (createReadme.ToLower() == "y")
                {
                    PackageHelper.CreateExampleReadme();
                    ConsoleHelper.Log("Created readme.md file.", MessageType.Success);
                }

                string createChangeLog = ConsoleHelper.AskForInput("Do you want to create a changelog.md file? (y/n): ");
                if (createChangeLog.ToLower() == "y")
                {
                    PackageHelper.CreateExampleChangelog();
                    ConsoleHelper.Log("Created changelog.md file.", MessageType.Success);
                }
            }
            else
            {
                throw new PackagesFileAlreadyExistsException();
            }
        }

        private bool IsValidProjectName(string input)
        {
            // The name needs at least one character, and every character must be a lowercase ASCII
            // letter, a digit or a hyphen.
            return !string.IsNullOrEmpty(input) && Regex.IsMatch(input, @"^[a-z0-9-]+$");
        }
    }
}
