/*
 * Converts a package JSON object to and from PackageModel by hand, reading properties in any order
 * and returning at the object's closing brace. Read takes the dependency map from either "require"
 * or "dependencies", but Write always emits "require", so a file read with "dependencies" is
 * written back under "require". Properties that are missing keep the values a new PackageModel
 * starts with, and JSON null strings become empty.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Semver;

namespace MelleNia.Models.Files;

public class PackageModelConverter : JsonConverter<PackageModel>
{
    public override PackageModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var package = new PackageModel();
        // The reader must already sit on the object's opening brace; any other token, such as an
        // array, is rejected.
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        while (reader.Read())
        {
            // The nested dependency object is consumed by Deserialize and unknown values by Skip,
            // so the first EndObject seen here is always the package's own.
            if (reader.TokenType == JsonTokenType.EndObject)
            {
                return package;
            }

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string? propertyName = reader.GetString();
                // Moves onto the value; an unknown property's value is skipped whole below.
                reader.Read();

                switch (propertyName)
                {
                    case "name":
                        package.Name = reader.GetString() ?? string.Empty;
                        break;
                    case "author":
                        package.Author = reader.GetString() ?? string.Empty;
                        break;
                    case "description":
                        package.Description = reader.GetString() ?? string.Empty;
                        break;
                    // A JSON null version gives 0.0.0 instead of failing.
                    case "version":
                        var versionStr = reader.GetString();
                        // Read as a semantic version, so "2" gives 2.0.0 and a prerelease or build
                        // suffix, which Version cannot hold, is dropped.
                        package.Version = versionStr != null ? SemVersion.Parse(versionStr, SemVersionStyles.Any).WithoutPrereleaseOrMetadata().ToVersion() : new Version(0, 0, 0);
                        break;
                    // If both keys appear, the one read later replaces the earlier map; a null
                    // value gives an empty map.
                    case "require":
                    case "dependencies":  // Handle both "dependencies" and "require"
                        package.Require = JsonSerializer.Deserialize<Dictionary<string, string>>(ref reader, options) ?? new Dictionary<string, string>();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        // Reached only when the input runs out before the package object closes.
        throw new JsonException("JSON ended unexpectedly.");
    }

    /// <summary>
    /// All five properties are always written in a fixed order, with null members written as an
    /// empty string, "0.0.0" or an empty object, so the output always has the shape Read expects.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, PackageModel value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("name", value.Name ?? string.Empty);
        writer.WriteString("author", value.Author ?? string.Empty);
        writer.WriteString("description", value.Description ?? string.Empty);
        writer.WriteString("version", value.Version?.ToString() ?? "0.0.0");
        writer.WritePropertyName("require");
        JsonSerializer.Serialize(writer, value.Require ?? new Dictionary<string, string>(), options);
        writer.WriteEndObject();
    }
}
