/*
 * Logs a user in or out against the remote API and keeps the local session in step: a successful
 * login replaces any stored session with the returned token and user details, and logout sends the
 * stored token before discarding the session.
 */
using MelleNia.Helpers;
using MelleNia.Models;
using MelleNia.Models.Responses;
using System.Net;
using System.Text.Json;
using static MelleNia.Helpers.ConsoleHelper;

namespace MelleNia.Services
{
    public class AuthenticationService
    {
        public static async Task<bool> Login(string email, string password)
        {
            string endpoint = Path.Combine(Constants.API.BASE_URL, "login");

            var loginData = new
            {
                email,
                password
            };

            WebRequestResponseModel response = await WebHelper.PostAsync(endpoint, loginData, null);

            // Only a 200 response counts as success; any other status returns false without
            // touching the stored session.
            if (response.ResponseStatusCode == HttpStatusCode.OK)
            {
                try
                {
                    LoginResponseModel? responseModel =
                        JsonSerializer.Deserialize<LoginResponseModel>(response.ResponseBody);

                    // Clearing first means no field from an earlier session survives; a missing
                    // token, user or field is saved as an empty string.
                    SessionStorageService.ClearSession();
                    SessionStorageService.SaveSession(new UserSessionData()
                    {
                        Token = responseModel?.Token ?? string.Empty,
                        Name = responseModel?.User?.Name ?? string.Empty,
                        Email = responseModel?.User?.Email ?? string.Empty
                    });

                    return true;
                }
                catch (JsonException ex)
                {
                    Log("Failed to parse login response: " + ex.Message, MessageType.Error);
                    return false;
                }
            }

            return false;
        }

        public static async Task Logout()
        {
            string endpoint = Path.Combine(Constants.API.BASE_URL, "logout");

            await WebHelper.PostAsync(endpoint, new { }, SessionStorageService.LoadSession()?.Token);
            SessionStorageService.ClearSession();
        }
    }
}
