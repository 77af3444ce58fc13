/*
 * Immutable name-value pair; the value defaults to empty when none is given.
 */
namespace MelleNia.Models;

public class Flag
{
    public string Name { get; }
    public string Value { get; }

    public Flag(string name, string value = "")
    {
        Name = name;
        Value = value;
    }
}
