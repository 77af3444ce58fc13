/*
 * Runs pxpm against the registry program, which the Registry fixture starts once for the whole
 * class. Each test uses a fresh Project whose site URL is the fixture's. Tests read back
 * package.json and package-lock.json to check what pxpm resolved, write files into the registry's
 * data folder to publish extra packages, and edit the require map between runs to drive update.
 * The fixture's data is shared by every test in the class, so a package published by one test
 * remains for the tests that follow.
 */
using MelleNia.Models.Files;
using MelleNia.Services;
using System.Text.Json;

namespace MelleNia.Tests;

/// <summary>
/// The networked jobs, against the registry stand-in.
/// </summary>
public class RegistryTests : IClassFixture<Registry>
{
    readonly Registry registry;
    readonly Project project;

    public RegistryTests(Registry registry)
    {
        this.registry = registry;
        // xUnit creates the class once per test, so each test gets a clean project folder and home
        // while sharing the one fixture.
        project = new Project(registry.Url);
    }

    PackagesModel PackageJson() => JsonSerializer.Deserialize<PackagesModel>(project.Read("package.json"))!;

    PackagesLockModel Lock() => JsonSerializer.Deserialize<PackagesLockModel>(project.Read("package-lock.json"))!;

    /// <summary>
    /// Publishes a version by writing only a package.json into packages/author/name/version. That
    /// is the layout FindVersionFolder scans, and the download route zips that folder as it is.
    /// </summary>
    void Publish(string author, string name, string version, string require = "{}")
    {
        string folder = Path.Combine(registry.Data, "packages", author, name, version);
        Directory.CreateDirectory(folder);
        // In a $$ raw string, single braces are literal JSON and double braces interpolate;
        // require is inserted as raw JSON text.
        File.WriteAllText(Path.Combine(folder, "package.json"), $$"""{"name":"{{name}}","author":"{{author}}","version":"{{version}}","require":{{require}}}""");
    }

    /// <summary>
    /// Rewrites package.json by deserializing it to PackagesModel and serializing the whole model
    /// back.
    /// </summary>
    void EditRequire(Action<Dictionary<string, string>> edit)
    {
        var package = PackageJson();
        edit(package.Require);
        project.Write("package.json", JsonSerializer.Serialize(package));
    }

    [Fact]
    public void Install_resolves_dependencies_unpacks_them_and_runs_all_run_files()
    {
        // The answers are y to running run files, the executable path, then A, which the
        // assertions show runs every run file.
        string output = project.Run($"y\n{Build.Pvx}\nA\n", "install", "acme/web", "acme/runner");

        // A package named without @ gets ^ plus its resolved version as its constraint.
        Assert.Equal(new() { ["acme/web"] = "^1.0.0", ["acme/runner"] = "^1.0.0" }, PackageJson().Require);
        Assert.Equal(Build.Pvx, PackageJson().Executable);
        // acme/util enters the lock file at 1.2.0 as a dependency of acme/web, even though it is
        // absent from require.
        Assert.Equal(new() { ["acme/web"] = new Version(1, 0, 0), ["acme/util"] = new Version(1, 2, 0), ["acme/runner"] = new Version(1, 0, 0) },
            Lock().Packages.ToDictionary(p => p.Key, p => p.Value.Version));
        Assert.True(project.Exists("vendor/acme/util/package.json"));
        Assert.True(project.Exists("vendor/acme/runner/data/readme.txt"));
        Assert.True(project.Exists("vendor_data/acme/runner"));
        // The executable at Build.Pvx echoes the run file's path and contents, and that is how
        // this check confirms the run file was run.
        Assert.Contains($"pvx: running {project.Dir}/vendor/acme/runner/run.pvx\nprint \"hello from acme/runner\"", output);
    }

    [Fact]
    public void Install_keeps_a_given_constraint_and_fetches_only_what_the_lock_file_misses()
    {
        project.Run("n\n", "install", "acme/util@~1.0.0", "acme/runner");
        // An explicit ~1.0.0 constraint is stored exactly as given.
        Assert.Equal("~1.0.0", PackageJson().Require["acme/util"]);
        // After this deletion the lock file still names two packages, but only runner remains on
        // disk, so the bare install must fetch util alone, at the locked 1.0.0.
        Directory.Delete(Path.Combine(project.Dir, "vendor", "acme", "util"), true);

        string output = project.Run("", "install");

        Assert.Contains("Installing 2 package(s) from lock file.", output);
        Assert.Contains("Package acme/runner is already on disk, skipping.", output);
        Assert.Contains("\"version\": \"1.0.0\"", project.Read("vendor/acme/util/package.json"));

        Publish("acme", "zero", "0.4.2");
        project.Run("n\n", "install", "acme/zero");
        // A 0.x version also gets a ^ constraint, giving ^0.4.2.
        Assert.Equal("^0.4.2", PackageJson().Require["acme/zero"]);
    }

    [Fact]
    public void Install_with_an_empty_lock_file_resolves_package_json()
    {
        // With a lock file that lists no packages, install resolves package.json's require
        // instead, and util comes in through web.
        project.Write("package.json", """{"require": {"acme/web": "^1.0.0"}}""");
        project.Write("package-lock.json", """{"packages": {}}""");

        project.Run("", "install");

        // The key order shows that a required package is written to the lock file before its
        // dependency.
        Assert.Equal(["acme/web", "acme/util"], Lock().Packages.Keys);
        Assert.True(project.Exists("vendor/acme/web/package.json"));
        Assert.True(project.Exists("vendor/acme/util/package.json"));
    }

    [Fact]
    public void Update_moves_a_package_to_the_newest_version_its_constraint_allows()
    {
        // Installed at an exact 1.0.0, after which the constraint is widened to ^1.0.0. Update
        // should then pick the newest 1.x version, 1.2.0, rather than 2.0.0.
        project.Run("n\n", "install", "acme/util@1.0.0");
        EditRequire(require => require["acme/util"] = "^1.0.0");

        string output = project.Run("", "update");

        Assert.Contains("~ acme/util (v1.0.0 => v1.2.0)", output);
        Assert.Equal(new Version(1, 2, 0), Lock().Packages["acme/util"].Version);
        Assert.Contains("\"version\": \"1.2.0\"", project.Read("vendor/acme/util/package.json"));
    }

    [Fact]
    public void Update_installs_a_newly_required_package_with_its_dependencies()
    {
        project.Run("n\nC\n", "install", "acme/runner");
        EditRequire(require => require["acme/web"] = "^1.0.0");

        project.Run("", "update");

        // The new package and its dependency are appended after the entry that already existed.
        Assert.Equal(["acme/runner", "acme/web", "acme/util"], Lock().Packages.Keys);
        Assert.True(project.Exists("vendor/acme/web/package.json"));
        Assert.True(project.Exists("vendor/acme/util/package.json"));
    }

    [Fact]
    public void Update_removes_a_package_that_nothing_requires_any_more()
    {
        // util is required directly at ^1.2.0, so it stays when web, which also needs util, is
        // dropped from require.
        project.Run("n\n", "install", "acme/util@^1.2.0");
        project.Run("n\n", "install", "acme/web");
        EditRequire(require => require.Remove("acme/web"));

        string output = project.Run("", "update");

        // In update's summary, - marks a removed package, just as ~ marks a changed version in the
        // test above.
        Assert.Contains("- acme/web (v1.0.0)", output);
        Assert.Equal(["acme/util"], Lock().Packages.Keys);
        Assert.False(project.Exists("vendor/acme/web"));
    }

    [Fact]
    public void Update_of_a_named_package_moves_it_down_and_writes_the_constraint()
    {
        project.Run("n\n", "install", "acme/util@2.0.0");

        // downgrade is accepted as a command. Given a named package, it writes that exact version
        // into require and moves the lock file to it.
        string output = project.Run("", "downgrade", "acme/util@1.0.0");

        Assert.Contains("Downgrading: acme/util (v1.0.0)", output);
        Assert.Equal("1.0.0", PackageJson().Require["acme/util"]);
        Assert.Equal(new Version(1, 0, 0), Lock().Packages["acme/util"].Version);
        // Naming a package that is not installed produces the not-found message.
        Assert.Contains("Provided package(s) not found.", project.Run("", "update", "acme/web"));
    }

    [Fact]
    public void Remove_deletes_the_package_from_disk_lock_file_and_package_json()
    {
        project.Run("n\n", "install", "acme/util");

        // rm is accepted in place of remove.
        Assert.Contains("Finished removal of package \"acme/util\".", project.Run("", "rm", "acme/util"));

        Assert.False(project.Exists("vendor/acme/util"));
        Assert.Empty(Lock().Packages);
        Assert.Empty(PackageJson().Require);
        Assert.Contains("Missing package parameter.", project.Run("", "remove"));
        Assert.Contains("Package \"acme/util\" is not installed.", project.Run("", "remove", "acme/util"));
    }

    [Fact]
    public void Run_files_can_be_run_one_by_one()
    {
        // Answering B, then y, runs the run files one at a time. The output shows the command
        // built from the executable path and the run file's path.
        string output = project.Run($"y\n{Build.Pvx}\nB\ny\n", "install", "acme/runner");

        Assert.Contains($"Automatically generated command: {Build.Pvx} {project.Dir}/vendor/acme/runner/run.pvx", output);
        Assert.Contains("print \"hello from acme/runner\"", output);
    }

    [Fact]
    public void Set_executable_path_asks_until_the_file_exists()
    {
        // An empty JSON object is package.json enough for this command.
        project.Write("package.json", "{}");

        // A path that does not exist is refused and the prompt is asked again; the second answer
        // is the one stored.
        string output = project.Run($"/no/such/pvx\n{Build.Pvx}\n", "set-pvx-path");

        Assert.Contains("The provided executable path does not exist.", output);
        Assert.Equal(Build.Pvx, PackageJson().Executable);
    }

    [Fact]
    public async Task Login_stores_the_session_that_private_packages_and_logout_use()
    {
        // Without a session, the registry answers 403 for the private package, and pxpm reports
        // that access is denied.
        Assert.Contains("You do not have access to the 'acme/secret' package.", project.Run("n\n", "install", "acme/secret"));
        Assert.Contains("Email cannot be empty.", project.Run("\n", "login"));

        // AuthenticationService runs inside this process and reads HOME and PXPM_SITE_URL from it,
        // so both are set for these calls and put back afterwards.
        string? home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", project.Home);
        Environment.SetEnvironmentVariable("PXPM_SITE_URL", registry.Url);
        try
        {
            // With the wrong password the registry answers 401, and Login returns false.
            Assert.False(await AuthenticationService.Login("jane@example.com", "wrong"));
            Assert.True(await AuthenticationService.Login("jane@example.com", "secret"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("PXPM_SITE_URL", null);
        }
        // The session file in the project's home records the email under Email, which is the
        // UserSessionData property name.
        Assert.Contains("\"Email\":\"jane@example.com\"", File.ReadAllText(Path.Combine(project.Home, ".pxpm_session_storage")));

        // With the session stored, the token is sent along and the private package installs.
        Assert.Contains("Finished operations for 1 packages.", project.Run("n\n", "install", "acme/secret"));
        Assert.Contains("Login cancelled.", project.Run("n\n", "signin"));

        Assert.Contains("You have been successfully logged out.", project.Run("", "logout"));
        Assert.False(File.Exists(Path.Combine(project.Home, ".pxpm_session_storage")));
        // The first logout deletes the session file, so a second logout finds no session.
        Assert.Contains("You are not currently logged in.", project.Run("", "logout"));
    }

    [Fact]
    public void A_newer_registry_version_shows_the_update_notice_and_update_self_fetches_the_updater()
    {
        // pxpm is copied into a folder of its own, so update-self writes the updater there and not
        // next to the shared build.
        string pxpmDir = Build.TempDir();
        Build.CopyDir(Path.GetDirectoryName(Build.Pxpm)!, pxpmDir);
        project.PxpmDll = Path.Combine(pxpmDir, "pxpm.dll");
        Assert.Contains("You are already running the latest version.", project.Run("", "update-self"));

        string versionFile = Path.Combine(registry.Data, "downloads", "version");
        // The registry's downloads/version file holds the version that pxpm compares with its own;
        // 9.0.0 is newer than it.
        File.WriteAllText(versionFile, "9.0.0");
        try
        {
            // The update command also prints the notice once a newer version is published.
            Assert.Contains("New pxpm Update Available", project.Run("", "update"));

            string output = project.Run("", "self-update");

            Assert.Contains("] 100%", output);
            // The updater is saved next to the copied pxpm.dll, and the command to run it is
            // printed.
            Assert.Contains($"chmod +x {pxpmDir}/updater && {pxpmDir}/updater", output);
            Assert.Contains("pxpm updater stand-in", File.ReadAllText(Path.Combine(pxpmDir, "updater")));
        }
        finally
        {
            // Put back to 1.0.0 in finally, so later tests on the shared fixture are not shown an
            // update.
            File.WriteAllText(versionFile, "1.0.0");
        }
    }

    [Fact]
    public void Unreachable_registry_is_reported()
    {
        // A fresh free port with no listener makes the registry unreachable.
        project.SiteUrl = $"http://127.0.0.1:{Build.FreePort()}";

        Assert.Contains("Could not access the API.", project.Run("", "install", "acme/util"));
    }

    [Fact]
    public void Install_refuses_unknown_installed_and_conflicting_packages()
    {
        Assert.Contains("Package \"acme/nope\" could not be found.", project.Run("n\n", "install", "acme/nope"));
        // A package whose dependency is absent from the registry fails, naming that dependency.
        Publish("acme", "broken", "1.0.0", """{"acme/missing":"^1.0.0"}""");
        Assert.Contains("Package \"acme/missing\" could not be found.", project.Run("n\n", "install", "acme/broken"));
        project.Run("n\n", "install", "acme/util@2.0.0");
        Assert.Contains("Package \"acme/util\" is already installed.", project.Run("n\n", "install", "acme/util"));
        string lockFile = project.Read("package-lock.json");

        // web needs util ^1.0.0 while util 2.0.0 is installed, so install reports a conflict and
        // writes nothing: the lock file is unchanged and web gets no vendor folder.
        string output = project.Run("n\n", "install", "acme/web");

        Assert.Contains("1 version conflict(s) found.", output);
        Assert.Contains("- acme/util", output);
        Assert.Equal(lockFile, project.Read("package-lock.json"));
        Assert.False(project.Exists("vendor/acme/web"));
    }

    [Fact]
    public void Update_and_install_without_package_files_are_refused()
    {
        // Runs in a folder with no package.json.
        Assert.Contains("Packages file not initialized in this directory.", project.Run("", "update"));
        Assert.Contains("Packages file not initialized in this directory.", project.Run("", "install"));
    }
}
