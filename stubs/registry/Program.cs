// Stand-in for pxpm's package registry, which can't be had here: it answers the calls pxpm makes,
// from a data folder read on each request. Usage: registry [dataFolder] [port] (defaults: data, 5080);
// binds to 127.0.0.1.
using System.IO.Compression;
using System.Text.Json.Nodes;
using Semver;

string dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
string port = args.Length > 1 ? args[1] : "5080";
// Tokens given out by login and not yet logged out.
var tokens = new HashSet<string>();

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

app.MapGet("/", () => "pxpm registry stand-in");

app.MapGet("/downloads/{file}", (string file) =>
{
    string path = Path.Combine(dataFolder, "downloads", Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
});

app.MapGet("/api/package/{author}/{name}/{constraint?}", (string author, string name, string? constraint, HttpRequest request) =>
{
    string? folder = FindVersionFolder(author, name, constraint);
    if (folder == null) return Results.NotFound();
    JsonNode package = ReadPackage(folder);
    return CanAccess(package, request) ? Results.Text(package.ToJsonString(), "application/json") : Results.StatusCode(403);
});

app.MapGet("/api/package/{author}/{name}/{version}/download", (string author, string name, string version, HttpRequest request) =>
{
    string? folder = FindVersionFolder(author, name, version);
    if (folder == null) return Results.NotFound();
    if (!CanAccess(ReadPackage(folder), request)) return Results.StatusCode(403);

    using var zip = new MemoryStream();
    ZipFile.CreateFromDirectory(folder, zip);
    return Results.Bytes(zip.ToArray(), "application/zip");
});

app.MapPost("/api/login", (JsonObject body) =>
{
    var users = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "users.json")))!.AsArray();
    var user = users.FirstOrDefault(u => (string?)u!["email"] == (string?)body["email"]
                                         && (string?)u!["password"] == (string?)body["password"]);
    if (user == null) return Results.Unauthorized();

    string token = Guid.NewGuid().ToString("N");
    lock (tokens) tokens.Add(token);
    return Results.Json(new { token, user = new { name = (string?)user["name"], email = (string?)user["email"] } });
});

app.MapPost("/api/logout", (HttpRequest request) =>
{
    lock (tokens) tokens.Remove(BearerToken(request));
    return Results.Ok();
});

app.Run();

// The folder of the newest version of author/name that meets the npm-style constraint; an empty
// constraint or "latest" takes the newest version.
string? FindVersionFolder(string author, string name, string? constraint)
{
    string packageFolder = Path.Combine(dataFolder, "packages", Path.GetFileName(author), Path.GetFileName(name));
    if (!Directory.Exists(packageFolder)) return null;

    if (string.IsNullOrEmpty(constraint) || constraint == "latest") constraint = "*";
    if (!SemVersionRange.TryParseNpm(constraint, out var range)) return null;

    return Directory.GetDirectories(packageFolder)
        .Select(dir => (dir, version: SemVersion.TryParse(Path.GetFileName(dir), SemVersionStyles.Any, out var v) ? v : null))
        .Where(entry => entry.version != null && entry.version.Satisfies(range))
        .OrderByDescending(entry => entry.version!, SemVersion.PrecedenceComparer)
        .Select(entry => entry.dir)
        .FirstOrDefault();
}

JsonNode ReadPackage(string folder) => JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "package.json")))!;

// A package marked "private": true is served only to a token that login gave out.
bool CanAccess(JsonNode package, HttpRequest request)
{
    if (package["private"]?.GetValue<bool>() != true) return true;
    lock (tokens) return tokens.Contains(BearerToken(request));
}

string BearerToken(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") ? header["Bearer ".Length..] : string.Empty;
}
