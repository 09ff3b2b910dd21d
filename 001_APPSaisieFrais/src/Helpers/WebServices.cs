/*
 * Sends each server action as a JSON POST through the shared HttpClient and base URL of
 * WebDataServices, and returns HTTP errors, unreachable servers and timeouts as text instead of
 * throwing. The public methods only pick a path and an anonymous body whose property names become
 * the JSON keys; byte arrays go out as base64 strings, as Json.NET writes them.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LIBSaisieFrais.Models;
using Newtonsoft.Json;

namespace APPSaisieFrais.Helpers
{
    /// <summary>
    /// Posts to the company server. The answer is its text: "#..." a server message, "$..." the
    /// server could not be reached, anything else success.
    /// </summary>
    public static class WebServices
    {
        public static Task<string> postForgotPass(string login)
        {
            return Post("/user/forgotpassword", new { login });
        }

        public static Task<string> deleteCharges(string index)
        {
            return Post("/cost/delete", new { index });
        }

        public static Task<string> postMileage(int idWorker, int mileage, string registration)
        {
            return Post("/cars/mileage", new { idWorker, mileage, registration });
        }

        public static Task<string> postChargesWithFile(PostCharges charge, byte[] picture, byte[] document, string documentExtension)
        {
            return Post("/cost/charges", new { charge, picture, document, documentExtension });
        }

        internal static async Task<string> Post(string path, object body)
        {
            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await WebDataServices.Client.PostAsync(WebDataServices.ServerUrl + path, content).ConfigureAwait(false);
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A 404 whose body is "not found" gives "#404 not found"; a success status returns
                // the body as it is, even when it is empty.
                return response.IsSuccessStatusCode ? text : "#" + (int)response.StatusCode + " " + text;
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException)
            {
                // The client's 30-second timeout arrives as TaskCanceledException, so a timeout
                // also yields "$..."; any other exception, such as a serialization error,
                // propagates to the caller.
                return "$" + exception.Message;
            }
        }
    }
}
