using System.Runtime.InteropServices;
using System.Security.Principal;

namespace MelleNia.Helpers;

public static class OSHelper
{
    /// <summary>
    /// Method that gets the OS that the application is being ran from.
    /// </summary>
    /// <returns>OS Name as Enum.</returns>
    public static OSName GetOperatingSystem()
    {
        // Defaults to Windows on unrecognised platforms. The checks are independent, so the last
        // match wins.
        var platform = OSName.Windows;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            platform = OSName.Windows;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            platform = OSName.Linux;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            platform = OSName.OSX;

        return platform;
    }

    /// <summary>
    /// Method that checks if user is administrator.
    /// </summary>
    /// <returns></returns>
    public static bool IsUserAdmin()
    {
        bool administrative;

        switch (GetOperatingSystem())
        {
            case OSName.Windows:
            {
                // WindowsIdentity is only reachable on Windows through this switch, so the other
                // platforms never touch it.
                using var identity = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(identity);
                administrative = principal.IsInRole(WindowsBuiltInRole.Administrator);
                break;
            }
            // Linux is always reported as admin without checking. macOS and any other platform
            // throw.
            case OSName.Linux:
                return true;
            default:
                throw new PlatformNotSupportedException(
                    "This method is not supported on the current operating system.");
        }

        return administrative;
    }
}
