using MelleNia.Models;

namespace MelleNia.Helpers;

/// <summary>
/// Splits "name@version" arguments, checks that the server can be reached, and parses command-line
/// flags.
/// </summary>
public static class CommandHelper
{
    /// <summary>
    /// Method for parsing requested pvx versions from args
    /// </summary>
    /// <param name="packageName"></param>
    /// <returns></returns>
    public static string ParsePackageVersionString(string packageName)
    {
        // cut off version info if present
        // ReSharper disable once InvertIf
        if (packageName.Contains('@'))
        {
            // Everything after the first '@' is taken, so "a@b@c" yields "b@c".
            packageName = packageName.Substring(packageName.IndexOf('@') + 1);
            return packageName;
        }

        // else
        return string.Empty;
    }

    /// <summary>
    /// Method for parsing version-less package names from args
    /// </summary>
    /// <param name="packageName"></param>
    /// <returns></returns>
    public static string ParsePackageNameString(string packageName)
    {
        if (packageName.Contains('@'))
            return packageName.Substring(0, packageName.IndexOf('@'));
        else
        {
            // An empty name falls through and returns empty, the same as the final return.
            if (packageName.Length > 0)
                return packageName;
        }

        return string.Empty;
    }

    /// <summary>
    /// Method for checking for pxpm api connectivity 
    /// </summary>
    /// <returns></returns>
    public static async Task<bool> CanAccessAPI()
    {
        // do a ping to prevent fatal error
        try
        {
            using HttpClient client = new HttpClient();
            // Ten seconds bounds the wait when the server is unreachable. Any exception, including
            // a timeout, counts as unreachable.
            client.Timeout = TimeSpan.FromSeconds(10);

            var response = await client.GetAsync(Constants.SITE_URL);
            if (response.IsSuccessStatusCode)
                return true;

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Method that parses command line arguments
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public static (string command, List<Flag> flags) ParseArgs(string[] args)
    {
        // A "--name" token takes the next non-flag token as its value. A flag followed by another
        // flag, or one at the end, gets an empty value. Only the first bare token becomes the
        // command, and any later bare tokens are dropped. For example, "install x --force --dry"
        // gives the command "install" and the flags (--force,"") and (--dry,"").
        var flags = new List<Flag>();
        var command = string.Empty;
        var hasName = false;
        var flag = string.Empty;

        foreach (var arg in args)
        {
            // if new argument has -- prefix
            if (arg.StartsWith("--"))
            {
                if (hasName)
                    flags.Add(new Flag(flag, ""));

                hasName = true;
                flag = arg;
            }
            // if argument has been recorded already
            else if (hasName)
            {
                flags.Add(new Flag(flag, arg));

                hasName = false;
                flag = string.Empty;
            }
            // if no command has been parsed
            else if (string.IsNullOrEmpty(command))
            {
                command = arg;
            }
        }

        // add remaining flag
        if (hasName)
            flags.Add(new Flag(flag, ""));

        return (command, flags);
    }
}
