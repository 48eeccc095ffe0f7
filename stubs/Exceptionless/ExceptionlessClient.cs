// Stand-in for the Exceptionless client, which is not served: the members the jobs call.
// SubmitLog posts a log event to ServerUrl with the ApiKey in the background and never throws.
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Exceptionless
{
    public class ExceptionlessConfiguration
    {
        public string ApiKey { get; set; }
        public string ServerUrl { get; set; }
    }

    public class ExceptionlessClient
    {
        private static readonly HttpClient http = new HttpClient();

        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

        public ExceptionlessConfiguration Configuration { get; } = new ExceptionlessConfiguration();

        public void SubmitLog(string message)
        {
            var url = Configuration.ServerUrl?.TrimEnd('/') + "/api/v2/events";
            var body = JsonConvert.SerializeObject(new[] { new { type = "log", message, date = DateTimeOffset.Now } });
            Task.Run(async () =>
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + Configuration.ApiKey);
                    (await http.SendAsync(request)).Dispose();
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
