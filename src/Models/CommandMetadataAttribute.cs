namespace MelleNia.Models;

/// <summary>
/// Name, description, usage and examples of a command, read by the help command.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class CommandMetadataAttribute : Attribute
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Usage { get; set; } = string.Empty;
    public string[] Examples { get; set; } = [];

    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(Name);
    }
}
