/*
 * Self-update support. It reads the running assembly's version, fetches the latest published
 * version string and compares the two. It can also download an OS-specific updater next to the
 * executable while drawing a text progress bar.
 */
using System.Reflection;
using MelleNia.Services;

namespace MelleNia.Helpers;

public static class SelfUpdateHelper
{
    public static Version GetCurrentAppVersion()
    {
        Assembly? assembly = Assembly.GetExecutingAssembly();
        if (assembly == null)
        {
            return new Version("0.0.0.0");
        }

        var assemblyVersion = assembly.GetName().Version;
        if (assemblyVersion == null)
        {
            return new Version("0.0.0.0");
        }

        return assemblyVersion;
    }

    /// <summary>
    /// The response body must parse as a System.Version. On network failure or unreadable text this
    /// returns 0.0.0, and no installed version is below that, so CheckForUpdate then reports no
    /// update.
    /// </summary>
    public static async Task<Version> GetLatestVersion()
    {
        var response = await WebHelper.GetAsync(Constants.DATA.VERSION_URL);
        var isParsed = Version.TryParse(response.ResponseBody, out var ver);
        if (isParsed)
        {
            return ver!;
        }
        return new Version(0, 0, 0);
    }
    
    /// <summary>
    /// Returns true only when the installed version is strictly lower than the latest; the message
    /// is printed only when requested.
    /// </summary>
    public static async Task<bool> CheckForUpdate(bool logUpdateMessage = false)
    {
        var installedVersion = GetCurrentAppVersion();
        var latestVersion = await GetLatestVersion();
        
        // Compare versions to check for the update 
        if (installedVersion < latestVersion)
        {
            // If logging update message flag is enabled
            // Log message about new version available
            if(logUpdateMessage)
            {
                ConsoleHelper.LogSelfUpdate(installedVersion, latestVersion);    
            }

            return true;
        }

        return false;
    }

    public static async Task DownloadLatestUpdater(OSName os)
    {
        string executableMainDirectory = AppDomain.CurrentDomain.BaseDirectory;
        if (executableMainDirectory == string.Empty)
        {
            throw new Exception("Failed to retrieve executing assembly.");
        }

        // The updater is saved in the application's base directory, as updater.exe on Windows and
        // as updater elsewhere, replacing any existing file.
        string updaterPath =
            Path.Combine(executableMainDirectory, os == OSName.Windows ? "updater.exe" : "updater");
        Progress<double> progress = new Progress<double>();
        // Each report is truncated to an int and drawn as a 50-character bar with one # per 2
        // percent: 50.7 becomes 50, giving 25 # and 25 spaces. Values of 99 or more show as 100,
        // so the bar ends full. The leading \r returns to the start of the console line so each
        // report overwrites the last.
        progress.ProgressChanged += (sender, e) =>
        {
            int percentage = (int) e;
            if (percentage >= 99)
            {
                percentage = 100;
            }
            
            ConsoleHelper.Log($"\r[{new string('#', percentage / 2)}{new string(' ', 50 - percentage/2)}] {percentage}%", MessageType.Default, true);
        };
        
        try
        {
            await WebHelper.DownloadFileAsync(
                os == OSName.Windows ? Constants.DATA.UPDATED_DOWNLOAD_URL_WINDOWS : Constants.DATA.UPDATED_DOWNLOAD_URL_LINUX,
                updaterPath, progress);
        }
        catch (Exception e)
        {
            // Any download failure, including a non-success status, is rethrown as WebException
            // with the original message only; the inner exception is not kept.
            throw new System.Net.WebException("Failed to download latest version, exception: " + e.Message);
        }
    }
}
