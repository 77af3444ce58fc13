/*
 * Carries an HTTP response body and status code, plus an exception for a failed request.
 */
namespace MelleNia.Models.Responses;

public class WebRequestResponseModel
{
    public string ResponseBody { get; set; } = string.Empty;
    public System.Net.HttpStatusCode ResponseStatusCode { get; set;}
    public Exception? Exception { get; set; }
}
