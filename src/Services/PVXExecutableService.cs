/*
 * Runs package "run.pvx" scripts through a user-configured external executable and manages that
 * executable's path in the packages file. CheckAndPromptRunFiles finds the packages that have a
 * run file under storage/author/name and hands them to an interactive menu, which passes each
 * chosen file to ExecuteRunFile. ExecuteRunFile reads the executable from the packages file on
 * every call and streams the child's output to the console. The wizard and the yes/no prompt keep
 * asking until they get valid input, then save the absolute path back to the packages file.
 */
using System.Diagnostics;
using MelleNia.Helpers;
using MelleNia.Models.Files;

namespace MelleNia.Services;

public class PVXExecutableService
{
    private readonly IPackageFileService _packageFileService;

    public PVXExecutableService()
    {
        // The service creates its own file service instead of receiving one.
        _packageFileService = new PackageFileService();
    }

    public async Task ExecuteRunFile(string runFilePath)
    {
        // The packages file is read again on every call, so a path just saved by the wizard is
        // picked up.
        var currentPackagesModel = await PackageHelper.ParseCurrentPackagesFile();
        
        
        string? executable = currentPackagesModel.Executable;

        if (string.IsNullOrEmpty(executable) || !File.Exists(executable))
        {
            ConsoleHelper.Log("The executable path is not set or the executable does not exist.", MessageType.Error);
            return;
        }

        try
        {
            using var process = new Process();
            process.StartInfo.FileName = executable;
            // ArgumentList passes the path as one argument, so spaces in it need no manual
            // quoting.
            process.StartInfo.ArgumentList.Add(runFilePath);  // Include the runFilePath as an argument
            // Shell execution must be off for output redirection to work.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;

            process.OutputDataReceived += (sender, args) =>
            {
                // Empty lines are dropped; a null Data also signals the end of the stream.
                if (!string.IsNullOrEmpty(args.Data))
                    Console.WriteLine(args.Data);
            };

            process.ErrorDataReceived += (sender, args) =>
            {
                if (!string.IsNullOrEmpty(args.Data))
                    ConsoleHelper.Log(args.Data, MessageType.Error);
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The parameterless WaitForExit also waits for the redirected streams to drain, so no
            // trailing output is lost; the calling thread blocks until the script exits.
            process.WaitForExit();
        }
        catch (Exception ex)
        {
            // Start failures, such as a file that exists but cannot be executed, are logged and
            // swallowed, so a menu loop carries on with the next package.
            ConsoleHelper.Log("An error occurred when trying to run the executable: " + ex.Message, MessageType.Error);
        }
    }

    /// <summary>
    /// Check if executable path is set in the packages model. If not, ask to set it.
    /// </summary>
    public async Task AskToSetExecutablePath()
    {
        // The prompt does not read the stored path; the answer is trimmed and compared
        // case-insensitively, so " Y " runs the wizard.
        string response = ConsoleHelper.AskForInput("You have not set your PVX executable path yet, would you like to do this now? (y/n): ");

        switch (response.Trim().ToLower())
        {
            case "y":
                await  SetExecutablePathWizard();
                break;
            case "n":
                ConsoleHelper.Log("Executable path setup skipped.", MessageType.Warning);
                break;
            default:
                ConsoleHelper.Log("Invalid input. Please enter 'y' for yes or 'n' for no.", MessageType.Error);
                await AskToSetExecutablePath(); // Recursively ask until a valid input is provided
                break;
        }
    }

    public async Task SetExecutablePathWizard()
    {
        ConsoleHelper.Log("Setting the executable path for the package manager.", MessageType.Success);
        ConsoleHelper.Log("", MessageType.Default);

        // Check if packages file exists before attempting to load it
        if (!PackageHelper.PackagesFileExists())
        {
            ConsoleHelper.Log("Packages file does not exist. Please ensure it's created before setting the executable path.", MessageType.Error);
            return;
        }

        // The current model is loaded first so the write below keeps every other field and changes
        // only Executable.
        var currentPackagesModel = await PackageHelper.ParseCurrentPackagesFile();

        
        var executablePath = await AskForExecutablePath();
        currentPackagesModel.Executable = executablePath;
        await _packageFileService.WritePackagesFile(currentPackagesModel);
        
        ConsoleHelper.Log("Executable path updated and normalized successfully.", MessageType.Success);
    }

    private async Task<string> AskForExecutablePath()
    {
        string path = ConsoleHelper.AskForInput("Please enter the full path of the PVX executable: ");
        // Directories fail File.Exists, so only an existing file ends the loop; the user is asked
        // again until one is given.
        if (!File.Exists(path))
        {
            ConsoleHelper.Log("The provided executable path does not exist. Please ensure the path is correct.", MessageType.Error);
            return await AskForExecutablePath();
        }

        var fileInfo = new FileInfo(path);
        // FullName resolves relative input against the current directory, e.g. "bin/pvx" typed in
        // /home/u/proj is stored as /home/u/proj/bin/pvx, so the stored path still works when run
        // from elsewhere.
        return fileInfo.FullName;
    }

    public async Task CheckAndPromptRunFiles(List<PackageModel> packages)
    {
        var packagesWithRunFile = new List<PackageModel>();

        foreach (var package in packages)
        {
            // Path layout is storage folder, then author, then name, then the run script file;
            // packages without that file are left out silently.
            string filePath = Path.Combine(Path.Combine(Constants.PACKAGE_STORAGE_FOLDER, package.Author, package.Name), Constants.PACKAGE_RUN_SCRIPT_FILE_NAME);
            if (File.Exists(filePath))
            {
                packagesWithRunFile.Add(package);
            }
        }

        // The menu only appears when at least one package has a run file.
        if (packagesWithRunFile.Any())
        {
            ConsoleHelper.Log("", MessageType.Default);
            ConsoleHelper.LogDetectedRunFiles(packagesWithRunFile);
            await HandleRunFilesInteraction(packagesWithRunFile);
        }
    }
    
    private async Task HandleRunFilesInteraction(List<PackageModel> packagesWithRunFile)
    {
        // Loaded before the prompt so option B can show the configured executable in the command
        // it displays.
        var currentPackagesModel = await PackageHelper.ParseCurrentPackagesFile();

        // Prompt the user for action
        ConsoleHelper.Log("How would you like to handle these?", MessageType.Default);
        string response = ConsoleHelper.AskForInput("Choose an option: (A) Run all, (B) Determine individually, (C) Don't run any: ");

        response = response.Trim().ToUpper();
        
        // The check comes after the answer, so when no executable is set nothing runs whichever
        // option was chosen.
        var isExecutableSet = await PackageHelper.IsExecutableSet();
        if (!isExecutableSet)
        {
            ConsoleHelper.Log("PVX executable not set, skipping run file(s).", MessageType.Warning);
            return;
        }
        
        switch (response)
        {
            case "A":
                foreach (var package in packagesWithRunFile)
                {
                    string runFilePath = Path.Combine(Path.Combine(Constants.PACKAGE_STORAGE_FOLDER, package.Author, package.Name), Constants.PACKAGE_RUN_SCRIPT_FILE_NAME);
                    // Checked again because the file can be removed between detection and this
                    // point; a missing file is reported and the loop moves on.
                    if (File.Exists(runFilePath))
                    {
                        // The storage path may be relative; the full path is passed so the child
                        // resolves it no matter which directory it uses.
                        string fullPath = Path.GetFullPath(runFilePath);
                        ConsoleHelper.Log("", MessageType.Default);
                        ConsoleHelper.Log("- Executing 'run.pvx' for " +  PackageHelper.GetPackageKey(package) + " using " + fullPath, MessageType.Success);
                        await ExecuteRunFile(fullPath);
                    }
                    else
                    {
                        ConsoleHelper.Log("Run file not found: " + runFilePath, MessageType.Error);
                    }
                }
                break;
            case "B":
                foreach (var package in packagesWithRunFile)
                {
                    string runFilePath = Path.Combine(Path.Combine(Constants.PACKAGE_STORAGE_FOLDER, package.Author, package.Name), Constants.PACKAGE_RUN_SCRIPT_FILE_NAME);
                    if (File.Exists(runFilePath))
                    {
                        string fullPath = Path.GetFullPath(runFilePath);
                        // Shown for information only and not quoted; the actual run goes through
                        // ExecuteRunFile, which reads the executable from the packages file again.
                        string commandPrompt = currentPackagesModel.Executable + " " + fullPath;
                        ConsoleHelper.Log("", MessageType.Default);
                        ConsoleHelper.Log("Automatically generated command: ", MessageType.Default, true);
                        ConsoleHelper.Log(commandPrompt + "\n", MessageType.Warning, true);
                        string execute = ConsoleHelper.AskForInput("Execute this command for package " + PackageHelper.GetPackageKey(package) + "? (y/n): ").Trim().ToLower();

                        // Only "y" runs the script; any other answer skips that package without
                        // asking again.
                        if (execute == "y")
                        {
                            ConsoleHelper.Log("", MessageType.Default);
                            ConsoleHelper.Log("- Executing 'run.pvx' for " + PackageHelper.GetPackageKey(package) + " using " + fullPath, MessageType.Success);
                            await ExecuteRunFile(fullPath);
                        }
                    }
                    else
                    {
                        ConsoleHelper.Log("Run file not found: " + runFilePath, MessageType.Error);
                    }
                }
                break;
            case "C":
                ConsoleHelper.Log("No 'run.pvx' files will be executed.", MessageType.Warning);
                break;
            default:
                ConsoleHelper.Log("Invalid option. Please choose A, B, or C.", MessageType.Error);
                // The recursive call parses the packages file again and shows the same list.
                await HandleRunFilesInteraction(packagesWithRunFile);  // Recursive call for valid input
                break;
        }
    }
}
