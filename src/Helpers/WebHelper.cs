/*
 * Thin HTTP layer over HttpClient. GET and POST return a response model instead of throwing,
 * carrying the body, the status code and any exception. File download streams a body to disk with
 * optional percentage progress and does throw on failure. Each call creates and disposes its own
 * client and adds a bearer token header only when a token is given.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MelleNia.Models.Responses;

namespace MelleNia.Helpers;

public static class WebHelper
{
    /// <summary>
    /// The body is read only for success status codes, so a 404 response yields a model with a
    /// status but no body.
    /// </summary>
    public static async Task<WebRequestResponseModel> GetAsync(string url, string? apiToken = null)
    {
        var responseModel = new WebRequestResponseModel();
        using (var client = new HttpClient())
        {
            if (!string.IsNullOrEmpty(apiToken))
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiToken);
            }

            try
            {
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    responseModel.ResponseBody = responseContent;
                }

                responseModel.ResponseStatusCode = response.StatusCode;
            }
            catch (Exception e)
            {
                // A network or transport failure is logged and recorded as status RedirectMethod
                // plus the exception. Callers must therefore check the exception or the status
                // rather than catch anything.
                ConsoleHelper.Log("Web exception: " + e.Message, MessageType.Error);
                responseModel.ResponseStatusCode = HttpStatusCode.RedirectMethod;
                responseModel.Exception = e;
            }
        }

        return responseModel;
    }

    /// <summary>
    /// The content object is serialized to JSON and sent as UTF-8 application/json. Unlike
    /// GetAsync, the body is read whatever the status code, so error responses keep their text.
    /// </summary>
    public static async Task<WebRequestResponseModel> PostAsync(string url, object content, string? apiToken = null)
    {
        var responseModel = new WebRequestResponseModel();
        using (var client = new HttpClient())
        {
            if (!string.IsNullOrEmpty(apiToken))
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiToken);
            }

            var json = JsonSerializer.Serialize(content);
            using (var httpContent = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                try
                {
                    var response = await client.PostAsync(url, httpContent);
                    responseModel.ResponseBody = await response.Content.ReadAsStringAsync();
                    responseModel.ResponseStatusCode = response.StatusCode;
                }
                catch (Exception e)
                {
                    ConsoleHelper.Log("Web exception: " + e.Message, MessageType.Error);
                    // The same RedirectMethod status and stored exception as in GetAsync mark a
                    // request that never got a response.
                    responseModel.ResponseStatusCode = HttpStatusCode.RedirectMethod;
                    responseModel.Exception = e;
                }
            }
        }

        return responseModel;
    }

    /// <summary>
    /// Only the headers are awaited before reading, so the body streams in 8 KB chunks and is never
    /// held whole in memory. A non-success status throws before the destination file is created.
    /// </summary>
    public static async Task DownloadFileAsync(string url, string destinationPath, IProgress<double>? progress, string? apiToken = null)
    {
        using (var httpClient = new HttpClient())
        {
            if (!string.IsNullOrEmpty(apiToken))
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiToken);
            }
            using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var fileStream =
                       new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
                {
                    // Content-Length can be absent; in that case no progress is reported, though
                    // the download still completes.
                    var totalBytes = response.Content.Headers.ContentLength;
                    var buffer = new byte[8192];
                    long bytesRead;
                    long bytesWritten = 0;

                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, (int) bytesRead);

                        // Update the total bytes written
                        bytesWritten += bytesRead;

                        // Calculate and report progress
                        if (progress != null && totalBytes != null)
                        {
                            // For example, 4096 of 8192 bytes written reports 50. The clamp keeps
                            // the value within 0 to 100 even if the server sends more bytes than
                            // it announced.
                            double percentage = (double) bytesWritten / (double) totalBytes * 100;
                            // Ensure the percentage is within the 0-100 range
                            percentage = Math.Clamp(percentage, 0, 100);
                            progress.Report(percentage);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Any exception from parsing, including one for empty text, gives false. The literal null
    /// parses to a null node without throwing, so it counts as valid.
    /// </summary>
    public static bool IsValidJson(string jsonString)
    {
        try
        {
            JsonNode.Parse(jsonString);
            return true; // Parsing succeeded, so the content is valid JSON
        }
        catch (FormatException)
        {
            return false; // Parsing failed with FormatException
        }
        catch (Exception)
        {
            return false; // Parsing failed with other exceptions
        }
    }
}
