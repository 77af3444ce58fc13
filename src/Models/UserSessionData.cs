/*
 * Session kept after login: the token with the user's name and email.
 */
namespace MelleNia.Models;

public class UserSessionData
{
    public string Token { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}
