/*
 * Provides the one blocking HTTP helper that the Click, Ixtano and PayMe clients share, plus a
 * helper that reduces a server address to its origin. Send serialises a non-null body as UTF-8
 * JSON and adds the given headers without validation. It returns the response text only for a 2xx
 * status. A non-2xx status, a timeout or any thrown error is logged and answered with null, so
 * callers never get an exception from it.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

namespace Clients.Common
{
    /// <summary>Shared HTTP call of the clients: JSON in, text out, failures logged and answered with null.</summary>
    internal static class Http
    {
        /// <summary>
        /// A single static instance serves every call from every client. When the 30-second timeout
        /// is reached, SendAsync throws, and the catch below turns that into a logged null.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string Send(ILogger logger, HttpMethod method, string url, object body, params (string Name, string Value)[] headers)
        {
            try
            {
                using (var request = new HttpRequestMessage(method, url))
                {
                    request.Headers.TryAddWithoutValidation("Accept", "application/json");
                    foreach (var header in headers)
                    {
                        // TryAddWithoutValidation lets values such as the Click Auth string or a
                        // Bearer token go out without header format checks.
                        request.Headers.TryAddWithoutValidation(header.Name, header.Value);
                    }
                    if (body != null)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    }

                    // Task.Run keeps a caller's synchronization context (the POS UI thread) out of the awaits.
                    using (var response = Task.Run(() => Client.SendAsync(request)).GetAwaiter().GetResult())
                    {
                        // The body is read before the status check so that it can be logged when
                        // the status is not a success.
                        var text = Task.Run(() => response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                        if (response.IsSuccessStatusCode)
                        {
                            return text;
                        }
                        logger.Error("{Method} {Url}: HTTP {StatusCode} {Body}", method, url, (int)response.StatusCode, text);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "{Method} {Url} не выполнен: {Message}", method, url, ex.Message);
                return null;
            }
        }

        /// <summary>scheme://host[:port] of a configured server address.</summary>
        public static string Origin(string server)
        {
            // new Uri throws on a relative or malformed address, and the exception reaches the
            // caller because this method has no try.
            var uri = new Uri(server);
            return uri.Scheme + "://" + uri.Authority;
        }
    }
}
