/*
 * Small enums used across the tool: update kinds, event kinds, console message kinds and operating
 * system names.
 */
namespace MelleNia.Helpers
{
    public enum UpdateType
    {
        Remove, Update, Install
    }

    public enum EventType
    {
        Default, Warning
    }

    public enum MessageType
    {
        Default, Warning, Error, Success
    }

    public enum OSName
    {
        Windows,
        Linux,
        OSX
    }
}
