/*
 * Runs pxpm in a fresh Project folder for the commands that need no registry, and compares what it
 * prints and the files it writes. It also calls CommandHelper and the PackageModel JSON converter
 * directly to check argument and package.json parsing. xUnit makes a new instance for each test,
 * so each test gets its own temporary project and home folder. The site URL points at a loopback
 * port with no listener.
 */
using MelleNia.Helpers;
using MelleNia.Models.Files;
using System.Text.Json;

namespace MelleNia.Tests;

/// <summary>
/// The jobs that need no registry, and the parsing rules the commands rest on.
/// </summary>
public class CommandTests
{
    readonly Project project = new();

    [Fact]
    public void Help_lists_the_nine_commands()
    {
        string output = project.Run("", "hlep");

        Assert.Contains("Available commands:", output);
        // Each of the nine names must appear indented by two spaces and followed by a colon, which
        // is the layout of one line of the list.
        foreach (string command in new[] { "init", "install", "update", "remove", "login", "logout", "update-self", "set-executable-path", "help" })
            Assert.Contains($"  {command}: ", output);
    }

    [Fact]
    public void Help_for_one_command_shows_its_usage_or_says_it_is_unknown()
    {
        string output = project.Run("", "help", "install");
        // These checks expect lines to end in \n alone, so output with \r\n line ends would fail
        // them.
        Assert.Contains("Description:\n  Install a single, list or existing list of package(s).", output);
        Assert.Contains("Usage:\n  install [package_name]@[package_version]", output);
        Assert.Contains("Examples:\n  install\n  install mypackage@1.0.0", output);

        Assert.Contains("Command \"x\" not found.", project.Run("", "help", "x"));
    }

    [Fact]
    public void Version_flag_prints_the_version_and_an_unknown_flag_is_named()
    {
        // Both --version and --v must print exactly one line; the pattern is anchored at both
        // ends, so any extra output fails the match.
        Assert.Matches(@"^pxpm v\d+\.\d+\.\d+ \(cli\)\n$", project.Run("", "--version"));
        Assert.Matches(@"^pxpm v\d+\.\d+\.\d+ \(cli\)\n$", project.Run("", "--v"));
        Assert.Equal("Flag \"--foo\" not recognized.\n", project.Run("", "--foo"));
    }

    [Fact]
    public void Unknown_command_and_no_command_are_refused()
    {
        Assert.Equal("Command \"foo\" not found.\n", project.Run("", "foo"));
        Assert.Equal("No paramaters provided.\n", project.Run(""));
    }

    [Fact]
    public void Init_asks_until_the_name_and_description_are_valid_and_writes_the_answers()
    {
        // 150 characters, over the 100-character limit that the prompt names.
        string tooLong = new('d', 150);
        // The answers are fed in order: an invalid name, then a valid one, the author, two
        // descriptions that are too long, a valid description, the version, and two y answers for
        // the prompts that follow.
        string output = project.Run($"My_Project\nmy-project\njack\n{tooLong}\n{tooLong}\nA short description.\n2.1.0\ny\ny\n", "init");

        Assert.Contains("Please provide a valid project name.", output);
        // Splitting on the message gives one more piece than the number of times it appears, so 2
        // here means both long answers were refused.
        Assert.Equal(2, output.Split("Description is too long (max 100 characters).").Length - 1);
        var package = JsonSerializer.Deserialize<PackagesModel>(project.Read("package.json"))!;
        Assert.Equal("my-project", package.Name);
        Assert.Equal("jack", package.Author);
        Assert.Equal("A short description.", package.Description);
        Assert.Equal(new Version(2, 1, 0), package.Version);
        Assert.Contains("# Your package", project.Read("readme.md"));
        Assert.Contains("# Changelog", project.Read("changelog.md"));
    }

    [Fact]
    public void Init_skip_writes_empty_fields_once()
    {
        string output = project.Run("", "init", "--skip");

        Assert.Contains("Skipping config generator.", output);
        var package = JsonSerializer.Deserialize<PackagesModel>(project.Read("package.json"))!;
        // --skip writes empty strings, not nulls, for the three text fields.
        Assert.Equal(("", "", ""), (package.Name, package.Author, package.Description));
        Assert.Equal(new Version(1, 0, 0), package.Version);
        Assert.Empty(package.Require);

        // A second init in the same folder is refused once package.json exists.
        Assert.Contains("The package.json file is already initialized in this directory.", project.Run("", "init", "--skip"));
    }

    [Fact]
    public void ParseArgs_takes_the_first_bare_word_as_command_and_pairs_flags_with_values()
    {
        // A bare word that follows no flag is dropped. x comes after the command and is dropped.
        // --force is followed by another flag, so its value is empty. dir becomes the value of
        // --out. y follows a value and is dropped. --dry is last, so its value is empty.
        var (command, flags) = CommandHelper.ParseArgs(["install", "x", "--force", "--out", "dir", "y", "--dry"]);

        Assert.Equal("install", command);
        Assert.Equal([("--force", ""), ("--out", "dir"), ("--dry", "")], flags.Select(f => (f.Name, f.Value)));
    }

    [Fact]
    public void Package_argument_splits_at_the_first_at_sign()
    {
        Assert.Equal(("acme/util", "^1.2.0"), (CommandHelper.ParsePackageNameString("acme/util@^1.2.0"), CommandHelper.ParsePackageVersionString("acme/util@^1.2.0")));
        Assert.Equal(("acme/util", ""), (CommandHelper.ParsePackageNameString("acme/util"), CommandHelper.ParsePackageVersionString("acme/util")));
        // Only the first @ splits, so a@b@c gives the name a and the constraint b@c. With no @ at
        // all, the constraint is empty.
        Assert.Equal(("a", "b@c"), (CommandHelper.ParsePackageNameString("a@b@c"), CommandHelper.ParsePackageVersionString("a@b@c")));
    }

    [Fact]
    public void Package_json_reads_dependencies_as_require_and_passes_over_other_fields()
    {
        // dependencies fills Require, while unknown fields such as private, and the nested
        // repository object below, are passed over.
        var package = JsonSerializer.Deserialize<PackageModel>(
            """{"name":"web","private":true,"author":"acme","version":"1.2.0","dependencies":{"acme/util":"^1.0.0"}}""")!;

        Assert.Equal(("web", "acme", new Version(1, 2, 0)), (package.Name, package.Author, package.Version));
        Assert.Equal("^1.0.0", package.Require["acme/util"]);
        // Serializing writes the map back out under the key require.
        Assert.Contains("\"require\":{\"acme/util\":\"^1.0.0\"}", JsonSerializer.Serialize(package));
        Assert.Equal("acme", JsonSerializer.Deserialize<PackageModel>("""{"repository":{"type":"git"},"author":"acme"}""")!.Author);
        // A one-part version reads as 2.0.0, and a prerelease suffix is dropped, so 1.3.0-beta.1
        // reads as 1.3.0.
        Assert.Equal(new Version(2, 0, 0), JsonSerializer.Deserialize<PackageModel>("""{"version":"2"}""")!.Version);
        Assert.Equal(new Version(1, 3, 0), JsonSerializer.Deserialize<PackageModel>("""{"version":"1.3.0-beta.1"}""")!.Version);
    }
}
