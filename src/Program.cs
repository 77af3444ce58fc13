/*
 * Declares the program's exception types and the entry point that runs one command. Main passes
 * the raw command-line arguments to a single shared CommandHandler and turns any exception that
 * escapes into one error line built from its Message, so each default message here is also the
 * text the user reads. Most types only set a default message or wrap an inner exception. The
 * install and version-conflict exceptions instead print a framed report to the console from their
 * constructors, so that report appears as soon as one is created, even before it is thrown.
 */
using MelleNia.Commands;
using MelleNia.Helpers;
using MelleNia.Models.Responses.Methods;
using static MelleNia.Helpers.ConsoleHelper;


namespace MelleNia
{
    namespace Exceptions
    {
        /// <summary>
        /// Raised for package.json creation failures; PackageFileService uses the wrapping
        /// constructor for any non-I/O write failure during initialization, keeping the cause as
        /// InnerException while Main shows only the outer message.
        /// </summary>
        public class PackagesFileCreationException : Exception
        {
            public PackagesFileCreationException() : base("Failed to create the package.json file.") { }
            public PackagesFileCreationException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// Reports that package.json already exists; the default text is what reaches the user
        /// through Main.
        /// </summary>
        public class PackagesFileAlreadyExistsException : Exception
        {
            public PackagesFileAlreadyExistsException() : base(
                "The package.json file is already initialized in this directory."
            )
            { }

            public PackagesFileAlreadyExistsException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// There is no message-only constructor, so custom text for this case always needs an inner
        /// exception alongside it.
        /// </summary>
        public class CommandNoParametersException : Exception
        {
            public CommandNoParametersException() : base("No paramaters provided.") { }

            public CommandNoParametersException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class CommandNotFoundException : Exception
        {
            public CommandNotFoundException() : base("Command not found.") { }
            public CommandNotFoundException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// PackageFileService throws this only when File.WriteAllTextAsync raises an IOException
        /// while the packages file is first created; later rewrite failures use
        /// PackagesFileUpdateException instead.
        /// </summary>
        public class PackagesFileIOException : Exception
        {
            public PackagesFileIOException() : base("Error occured while writing to the package file.") { }

            public PackagesFileIOException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// PackageFileService.WritePackagesFile wraps every failure in this type, including
        /// serialization errors, not only file I/O.
        /// </summary>
        public class PackagesFileUpdateException : Exception
        {
            public PackagesFileUpdateException()
                : base("Failed to update packages file.") { }

            public PackagesFileUpdateException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// Its default text is identical to ParsePackageFileException, so the console line alone
        /// does not show which of the two was thrown.
        /// </summary>
        public class PackagesFileParseException : Exception
        {
            public PackagesFileParseException()
                : base("Failed to parse package file.") { }

            public PackagesFileParseException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class PackagesFileNotInitializedException : Exception
        {
            public PackagesFileNotInitializedException()
                : base("Packages file not initialized in this directory.") { }

            public PackagesFileNotInitializedException(
                string message, Exception innerException
            )
                : base(message, innerException) { }
        }

        /// <summary>
        /// Besides the default and wrapping forms it accepts a bare message, so a caller can name
        /// the missing package without an inner exception.
        /// </summary>
        public class PackageNotFoundException : Exception
        {
            public PackageNotFoundException() : base("Package not found.") { }
            public PackageNotFoundException(string message) : base(message) { }
            public PackageNotFoundException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// Offers only the default and message-only forms, so it cannot carry an inner exception.
        /// </summary>
        public class PackageNotInstalledException : Exception
        {
            public PackageNotInstalledException() : base("Package not installed.") { }
            public PackageNotInstalledException(string message) : base(message) { }
        }


        public class PackageDownloadException : Exception
        {
            public PackageDownloadException() : base("Failed to download package.") { }
            public PackageDownloadException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class PackageParseException : Exception
        {
            public PackageParseException() : base("Failed to parse package.") { }
            public PackageParseException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class PackageInstallException : Exception
        {
            public PackageInstallException() : base("Failed to install package.") { }

            /// <summary>
            /// Logs a framed header with the number of collected errors, then one numbered line per
            /// exception starting at 1; with two errors the lines read "Exception 1: …" and
            /// "Exception 2: …". Nothing is passed to the base constructor, so Message keeps the
            /// framework's default text and the details exist only in what is written to the
            /// console here.
            /// </summary>
            public PackageInstallException(Models.Files.PackageModel packageModel, List<Exception> exceptions)
            {
                Log("───────────────────────────────────────────────────────────────", MessageType.Error);
                Log("Package installation aborted,", MessageType.Error);
                Log($"{exceptions.Count} exception(s) occured.", MessageType.Error);
                Log("───────────────────────────────────────────────────────────────", MessageType.Error);

                int exceptionIndex = 1;
                foreach (Exception exception in exceptions)
                {
                    Log($"Exception {exceptionIndex}: {exception.Message}", MessageType.Error);
                    exceptionIndex++;
                }
            }
        }

        public class VersionConflictException : Exception
        {
            public VersionConflictException() : base("One or more version conflicts have been found.") { }

            /// <summary>
            /// Prints a framed header with the abort message and the conflict count, a blank line,
            /// an explanatory line, one "- name" line per conflicting package and a trailing blank
            /// line. A null abortMessage prints an empty line instead of failing. As with
            /// PackageInstallException, no message reaches the base constructor.
            /// </summary>
            public VersionConflictException(
                CheckVersionConflictsResponseModel versionConflictResponseModel,
                string abortMessage
            )
            {
                MelleNia.Helpers.ConsoleHelper.Log(
                    "───────────────────────────────────────────────────────────────", MessageType.Error
                );
                MelleNia.Helpers.ConsoleHelper.Log(abortMessage ?? "", MessageType.Error);
                MelleNia.Helpers.ConsoleHelper.Log(
                    $"{versionConflictResponseModel.ConflictingPackages.Count} version conflict(s) found.", MessageType.Error
                );
                MelleNia.Helpers.ConsoleHelper.Log(
                    "───────────────────────────────────────────────────────────────", MessageType.Error
                );
                MelleNia.Helpers.ConsoleHelper.Log("", MessageType.Error);
                MelleNia.Helpers.ConsoleHelper.Log(
                    "One or more version conflict(s) found in the following package(s) or dependency(s):",
                    MessageType.Error
                );

                // Entries print in the order ConflictingPackages holds them; for ["a/x", "b/y"]
                // the output is "- a/x" then "- b/y".
                foreach (string conflictingPackage in versionConflictResponseModel.ConflictingPackages)
                {
                    ConsoleHelper.Log(
                        "- " + conflictingPackage,
                        MessageType.Error
                    );
                }

                ConsoleHelper.Log("", MessageType.Error);
            }
        }

        public class PackageAlreadyInstalledException : Exception
        {
            public PackageAlreadyInstalledException() : base("Package already installed.") { }
            public PackageAlreadyInstalledException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// LockFileService.InitializeLockFile throws this for any failure writing the new lock file
        /// that is not an IOException.
        /// </summary>
        public class LockFileCreationException : Exception
        {
            public LockFileCreationException() : base("Failed to create the lock file.") { }
            public LockFileCreationException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// Used only for IOException during lock file initialization; rewrites of an existing lock
        /// file fail with LockFileUpdateException.
        /// </summary>
        public class LockFileIOException : Exception
        {
            public LockFileIOException() : base("Error occured while writing the lock file.") { }

            public LockFileIOException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class LockFileParseException : Exception
        {
            public LockFileParseException()
                : base("Failed to parse lock file.") { }

            public LockFileParseException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// LockFileService.WriteLockFile wraps every failure in this type, covering serialization
        /// as well as the file write.
        /// </summary>
        public class LockFileUpdateException : Exception
        {
            public LockFileUpdateException()
                : base("Failed to update lock file.") { }

            public LockFileUpdateException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class ParsePackageFileException : Exception
        {
            public ParsePackageFileException()
                : base("Failed to parse package file.") { }

            public ParsePackageFileException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class NoPackagesToInstallOrUpdateException : Exception
        {
            public NoPackagesToInstallOrUpdateException()
                : base("Nothing to install or update.") { }

            public NoPackagesToInstallOrUpdateException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        public class PackageDeleteIOException : Exception
        {
            public PackageDeleteIOException()
                : base("Failed to delete package.") { }

            public PackageDeleteIOException(string message, Exception innerException)
                : base(message, innerException) { }
        }

        /// <summary>
        /// The default text puts the failure down to connectivity; the wrapping constructor lets a
        /// caller supply more specific text with the cause attached.
        /// </summary>
        public class NoApiAccessException : Exception
        {
            public NoApiAccessException() : base("Could not access the API. This is most likely an issue with your internet connection.")
            {
            }
            public NoApiAccessException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// The message-only form lets a caller name the specific package the user cannot reach.
        /// </summary>
        public class NoPackageAccessException : Exception
        {
            public NoPackageAccessException() : base("You do not have access to this package.")
            {
            }
            public NoPackageAccessException(string message) : base(message)
            {
            }
            public NoPackageAccessException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }


        /// <summary>
        /// Only the default and wrapping forms exist, so a custom message again requires an inner
        /// exception.
        /// </summary>
        public class FlagNotFoundException : Exception
        {
            public FlagNotFoundException() : base("Flag not found.")
            {
            }
            public FlagNotFoundException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// The message-only form allows naming the command that needed elevated rights.
        /// </summary>
        public class NoAdminPermissionsException : Exception
        {
            public NoAdminPermissionsException() : base("This command requires administrator privileges.")
            {
            }
            public NoAdminPermissionsException(string message) : base(message)
            {
            }
            public NoAdminPermissionsException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }
    }

    class Program
    {
        /// <summary>
        /// Static initialization creates this before Main first touches it, and the field is public
        /// so other code can reach the same handler instance.
        /// </summary>
        public static CommandHandler commandHandler = new CommandHandler();

        static async Task Main(string[] args)
        {
            // Every exception from command handling ends here, including the types above; only its
            // Message is logged, so inner exceptions and stack traces are not shown and Main then
            // returns normally.
            try
            {
                await commandHandler.Handle(args);
            }
            catch (Exception exception)
            {
                Log(exception.Message, MessageType.Error);
            }
        }
    }


}
