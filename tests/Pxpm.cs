/*
 * Gives the tests the paths of the built pxpm and registry programs and the means to run them.
 * Build finds the solution root and makes temporary folders and free ports. Registry starts the
 * registry program on a copy of its data and waits until it answers. Project runs pxpm as a child
 * process with its own project and home folders. Tests run one at a time across the assembly,
 * because RegistryTests changes process-wide environment variables and the shared registry data,
 * which concurrent tests would also see.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelleNia.Tests;

/// <summary>
/// Paths to the built pxpm and registry stand-in, in the configuration the tests were built in.
/// </summary>
public static class Build
{
    public static readonly string Root = FindRoot();
    /// <summary>
    /// The configuration name is taken from the folder above the test binaries' framework folder,
    /// for example Debug in bin/Debug/&lt;framework&gt;.
    /// </summary>
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    public static readonly string Pxpm = Path.Combine(Root, "src", "bin", Configuration, "net10.0", "pxpm.dll");
    public static readonly string Registry = Path.Combine(Root, "stubs", "registry", "bin", Configuration, "net10.0", "registry.dll");
    public static readonly string Pvx = Path.Combine(Root, "stubs", "pvx", "pvx");

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "pxpm.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }

    public static int FreePort()
    {
        // Port 0 lets the OS pick a free loopback port. The listener is then stopped so that the
        // caller can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string TempDir()
    {
        // Each call makes a new empty folder, named by a GUID, under pxpm-tests in the system temp
        // folder.
        string dir = Path.Combine(Path.GetTempPath(), "pxpm-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static void CopyDir(string from, string to)
    {
        // Target paths come from text replacement of the from prefix. Directories are created
        // first, so every file's folder exists before File.Copy runs; File.Copy overwrites
        // existing files.
        foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to), true);
    }
}

/// <summary>
/// The registry stand-in on a free loopback port, serving a copy of its sample data.
/// </summary>
public sealed class Registry : IDisposable
{
    public string Url { get; }
    public string Data { get; } = Build.TempDir();
    readonly Process process;

    public Registry()
    {
        // The fixture serves a copy, so files that tests publish or change under Data leave the
        // sample data untouched.
        Build.CopyDir(Path.Combine(Build.Root, "stubs", "registry", "data"), Data);
        Url = $"http://127.0.0.1:{Build.FreePort()}";
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // The arguments follow the registry's usage: the built dll, then the data folder, then the
        // port.
        foreach (string arg in new[] { Build.Registry, Data, new Uri(Url).Port.ToString() }) info.ArgumentList.Add(arg);
        process = Process.Start(info)!;
        // Both streams are read asynchronously, so the child is never blocked by a full pipe.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        using var client = new HttpClient();
        // Polls the root route up to 100 times, 100 ms apart, which is about ten seconds. A
        // refused connection surfaces from .Result as an AggregateException and is treated as not
        // started yet.
        for (int i = 0; i < 100; i++)
        {
            try { if (client.GetAsync(Url).Result.IsSuccessStatusCode) return; }
            catch (AggregateException) { }
            Thread.Sleep(100);
        }
        throw new InvalidOperationException("The registry stand-in did not start.");
    }

    public void Dispose()
    {
        // Kill(true) also ends the processes started under the dotnet host.
        process.Kill(true);
        process.Dispose();
    }
}

/// <summary>
/// A project folder and home folder of its own, in which pxpm runs as a user runs it.
/// </summary>
public class Project
{
    /// <summary>
    /// Two fresh temp folders: the project folder where pxpm runs, and a HOME for its per-user
    /// files such as the session store.
    /// </summary>
    public string Dir { get; } = Build.TempDir();
    public string Home { get; } = Build.TempDir();
    public string SiteUrl { get; set; }
    public string PxpmDll { get; set; } = Build.Pxpm;

    /// <param name="siteUrl">The registry; by default a loopback port nothing listens on.</param>
    public Project(string? siteUrl = null)
    {
        // The default port is freed right after it is found, so network calls fail instead of
        // reaching a registry.
        SiteUrl = siteUrl ?? $"http://127.0.0.1:{Build.FreePort()}";
    }

    /// <summary>
    /// Runs pxpm with the given arguments, answering its prompts with <paramref name="input"/>,
    /// and returns what it printed.
    /// </summary>
    public string Run(string input, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        info.ArgumentList.Add(PxpmDll);
        foreach (string arg in args) info.ArgumentList.Add(arg);
        // HOME and PXPM_SITE_URL redirect pxpm's home folder and registry for this run only.
        info.Environment["HOME"] = Home;
        info.Environment["PXPM_SITE_URL"] = SiteUrl;

        using var process = Process.Start(info)!;
        // Both streams are drained from the start, before any input is written, so the child
        // cannot block on a full pipe while the test waits on it.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(input);
        // Closing stdin signals end of input, so any prompt beyond the given answers reads nothing
        // instead of waiting.
        process.StandardInput.Close();
        // After 60 seconds the process tree is killed, and whatever was printed up to then is
        // still returned.
        if (!process.WaitForExit(60_000)) process.Kill(true);
        // Standard error is appended after standard output rather than interleaved with it, so
        // tests search the combined text with Contains.
        return output.Result + error.Result;
    }

    public string Read(string path) => File.ReadAllText(Path.Combine(Dir, path));

    public void Write(string path, string text) => File.WriteAllText(Path.Combine(Dir, path), text);

    public bool Exists(string path) => Path.Exists(Path.Combine(Dir, path));
}
