/*
 * Holds fixed names and addresses shared across the tool. These are the file and folder names for
 * packages, the lock file and vendor storage, and the command names with their aliases. It also
 * holds the registry addresses, all built from SITE_URL, and the template text for the example
 * readme and changelog. The address members are properties, not constants, so each read sees the
 * environment variable as it is at that moment.
 */
using System.Collections.Generic;

namespace MelleNia
{
    public static class Constants
    {
        /// <summary>
        /// The project's package.json; PACKAGE_FILE_NAME, of the same value, names the one inside
        /// each package under vendor.
        /// </summary>
        public const string PACKAGES_FILE_NAME = "package.json";
        /// <summary>
        /// Name of the lock file kept beside the project's package.json.
        /// </summary>
        public const string PACKAGES_LOCK_FILES_NAME = "package-lock.json";
        public const string PACKAGE_FILE_NAME = "package.json";
        public const string PACKAGE_STORAGE_FOLDER = "vendor";
        public const string PACKAGE_STORAGE_DATA_FOLDER = "vendor_data";
        public const string PACKAGE_RUN_SCRIPT_FILE_NAME = "run.pvx";
        /// <summary>
        /// The registry's root, from which the addresses below are formed; the PXPM_SITE_URL
        /// environment variable replaces it.
        /// </summary>
        public static string SITE_URL =>
            (Environment.GetEnvironmentVariable("PXPM_SITE_URL") ?? "https://pkg-registry.example").TrimEnd('/') + "/";

        /// <summary>
        /// Canonical command names; Aliases maps each alternative spelling onto one of these.
        /// </summary>
        public static class COMMANDS
        {
            public const string INIT = "init";
            public const string INSTALL = "install";
            public const string REMOVE = "remove";
            public const string UPDATE = "update";
            public const string HELP = "help";
            public const string UPDATE_SELF = "update-self";
            public const string LOGIN = "login";
            public const string LOGOUT = "logout";
            public const string SET_EXECUTABLE_PATH = "set-executable-path";

            /// <summary>
            /// Keys must be unique, since the collection initializer throws on a duplicate key.
            /// Lookups use the dictionary's default comparer, which is case-sensitive, so "RM" is
            /// not an alias for "remove".
            /// </summary>
            public static readonly IReadOnlyDictionary<string, string> Aliases = new Dictionary<string, string>
            {
                { "initialize", INIT },
                { "ini", INIT },
                { "i", INSTALL },
                { "add", INSTALL },
                { "uninstall", REMOVE },
                { "delete", REMOVE },
                { "rm", REMOVE },
                { "r", REMOVE },
                { "up", UPDATE },
                { "upgrade", UPDATE },
                { "downgrade", UPDATE },
                { "hlep", HELP },
                { "self-update", UPDATE_SELF },
                { "sign-in", LOGIN },
                { "signin", LOGIN },
                { "sign-out", LOGOUT },
                { "signout", LOGOUT },
                { "logoff", LOGOUT },
                { "set-pvx-path", SET_EXECUTABLE_PATH }
            };
        }

        public static class API
        {
            /// <summary>
            /// SITE_URL always ends in exactly one slash, since the trim removes repeats before one
            /// is added back. BASE_URL itself has no trailing slash, so joining it with
            /// ROUTE_PACKAGE_SINGLE, which starts with "/", gives ".../api/package".
            /// </summary>
            public static string BASE_URL => SITE_URL + "api";
            public const string ROUTE_PACKAGE_SINGLE = "/package";
        }

        public static class DATA
        {
            /// <summary>
            /// These three download addresses hang directly off SITE_URL; the Windows updater ends
            /// in "updater.exe" and the Linux one in "updater.linux".
            /// </summary>
            public static string UPDATED_DOWNLOAD_URL_WINDOWS => SITE_URL + "downloads/updater.exe";
            public static string UPDATED_DOWNLOAD_URL_LINUX => SITE_URL + "downloads/updater.linux";
            public static string VERSION_URL => SITE_URL + "downloads/version";
        }
        
        public static class EXAMPLES
        {
            /// <summary>
            /// Each template begins with a line break because its verbatim string opens on a new
            /// line.
            /// </summary>
            public const string README_MARKDOWN_CONTENT = @"
# Your package

A brief description of your project goes here.

## Table of Contents

- [Installation](#installation)
- [Usage](#usage)
- [Contributing](#contributing)

## Installation

Provide step-by-step instructions on how to install and set up your project. 
";

            public const string CHANGELOG_MARKDOWN_CONTENT = @"
# Changelog [1.0.0] - year-month-day
### Added
- Initial release of the package.
- Implemented feature ABC.

### Changed
- Improved performance in module XYZ.

### Deprecated
- Deprecated function DeprecatedFunction().

### Removed
- Removed feature XYZ.

### Fixed
- Fixed issue with module XYZ.
- Bug fixes and improvements.";
        }
    }
}
