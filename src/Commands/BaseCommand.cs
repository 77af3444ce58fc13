/*
 * Shared base for every command. A subclass gets its raw parameters and optional flags, implements
 * Handle, and inherits reflection helpers that find commands through the CommandMetadataAttribute
 * on their class. Each lookup scans the executing assembly again, so a new subclass is found
 * without any registration.
 */
using System.Reflection;
using MelleNia.Managers;
using MelleNia.Models;

namespace MelleNia.Commands;

public abstract class BaseCommand
{
    protected string[] parameters;
    protected List<Flag> flags;
    protected IPackageManager packageManager;
    public abstract Task Handle();

    /// <summary>
    /// A null flags list becomes an empty list, so subclasses can iterate flags without a null
    /// check. Every command instance builds its own PackageManager.
    /// </summary>
    protected BaseCommand(string[] args, List<Flag>? flags = null)
    {
        parameters = args;
        this.flags = flags ?? new List<Flag>();
        packageManager = new PackageManager();
    }

    /// <summary>
    /// Returns a new attribute that copies the four fields. A type with no attribute yields an
    /// empty attribute rather than null.
    /// </summary>
    public virtual CommandMetadataAttribute GetCommandMetadata(Type commandType)
    {
        var commandMetadata = commandType.GetCustomAttribute<CommandMetadataAttribute>();
        if (commandMetadata != null)
        {
            return new CommandMetadataAttribute()
            {
                Name = commandMetadata.Name,
                Description = commandMetadata.Description,
                Usage = commandMetadata.Usage,
                Examples = commandMetadata.Examples
            };
        }

        return new CommandMetadataAttribute();
    }

    /// <summary>
    /// Names match regardless of case, so "HELP" finds the help command. The first matching
    /// subclass in reflection order wins, and null means nothing matched.
    /// </summary>
    public virtual Type? GetCommandTypeByMetadataName(string metadataName)
    {
        var commandTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => t.IsSubclassOf(typeof(BaseCommand)));

        foreach (var commandType in commandTypes)
        {
            var commandMetadata = commandType.GetCustomAttribute<CommandMetadataAttribute>();

            if (commandMetadata != null && commandMetadata.Name.Equals(metadataName, StringComparison.OrdinalIgnoreCase))
            {
                return commandType;
            }
        }

        return null;
    }

    /// <summary>
    /// Chains the two lookups. An unknown name gives an empty attribute, which HelpCommand detects
    /// with IsEmpty.
    /// </summary>
    public virtual CommandMetadataAttribute GetCommandMetadataByMetadataName(string metadataName)
    {
        var commandType = GetCommandTypeByMetadataName(metadataName);
        if (commandType != null)
        {
            return GetCommandMetadata(commandType);
        }

        return new CommandMetadataAttribute();
    }

    /// <summary>
    /// Includes every subclass, whether or not it carries the attribute, so unannotated subclasses
    /// appear with empty metadata.
    /// </summary>
    public virtual List<Type> GetAllCommands()
    {
        var commandTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => t.IsSubclassOf(typeof(BaseCommand)))
            .ToList();

        return commandTypes;
    }
}
