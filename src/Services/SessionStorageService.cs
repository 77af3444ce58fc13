/*
 * Persists one UserSessionData object as JSON in a dot-file in the user's profile folder, with
 * static save, load and clear calls that share that one path.
 */
using System.Text.Json;

namespace MelleNia.Services;

public class SessionStorageService
{
    private static readonly string FileName = ".pxpm_session_storage";
    private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), 
        FileName);
    
    public static void SaveSession(MelleNia.Models.UserSessionData sessionData)
    {
        // The profile folder is created if it is missing, so the write does not fail on a missing
        // directory.
        var dirPath = Path.GetDirectoryName(FilePath);
        if (!Directory.Exists(dirPath))
        {
            Directory.CreateDirectory(dirPath!);
        }

        var json = JsonSerializer.Serialize(sessionData);
        // Each save replaces the whole file.
        File.WriteAllText(FilePath, json);
    }

    public static MelleNia.Models.UserSessionData? LoadSession()
    {
        if (File.Exists(FilePath))
        {
            var json = File.ReadAllText(FilePath);
            // A missing file and malformed JSON both give null; other read errors propagate to the
            // caller.
            try
            {
                return JsonSerializer.Deserialize<MelleNia.Models.UserSessionData>(json);
            }
            catch (JsonException)
            {
                return null; // Return null if deserialization fails
            }
        }
        else
        {
            return null;
        }
    }

    public static void ClearSession()
    {
        if (File.Exists(FilePath))
        {
            File.Delete(FilePath);
        }
    }
}
