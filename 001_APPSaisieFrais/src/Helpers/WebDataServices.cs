using System;
using System.Net.Http;
using System.Threading.Tasks;
using APPSaisieFrais.Resx;
using Newtonsoft.Json;

namespace APPSaisieFrais.Helpers
{
    /// <summary>
    /// Reads JSON from the company server, whose address is the SAISIEFRAIS_SERVER_URL setting.
    /// </summary>
    public class WebDataServices
    {
        public static WebDataServices Instance { get; } = new WebDataServices();

        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string ServerUrl => Environment.GetEnvironmentVariable("SAISIEFRAIS_SERVER_URL") ?? "http://127.0.0.1:5080";

        public T Get<T>(string path)
        {
            return GetAsync<T>(path).GetAwaiter().GetResult();
        }

        public async Task<T> GetAsync<T>(string path)
        {
            string json = await Client.GetStringAsync(ServerUrl + path).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// JSON of Connect, or text starting with "$" when the server cannot be reached.
        /// </summary>
        public Task<string> UserConnect(string login, string pwd)
        {
            return WebServices.Post("/user/connect", new { login, password = pwd, version = AppResources.APP_VERSION });
        }
    }
}
