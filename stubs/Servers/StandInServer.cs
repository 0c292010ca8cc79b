// Stand-in for the real Click, PayMe and Ixtano services, for tests and the example only.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Servers
{
    /// <summary>One HttpListener on host:port; each request is handled on the thread pool.</summary>
    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; private set; }
        public string Origin { get; private set; }

        internal void Start(string host, int port)
        {
            Port = port;
            Origin = $"http://{host}:{port}";
            _listener.Prefixes.Add(Origin + "/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { return; } // stopped
                    _ = Task.Run(() =>
                    {
                        try { Handle(context); }
                        catch (Exception ex) { Reply(context, 500, "text/plain", ex.Message); }
                    });
                }
            });
        }

        protected abstract void Handle(HttpListenerContext context);

        protected static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        protected static void Json(HttpListenerContext context, int status, object body) =>
            Reply(context, status, "application/json; charset=utf-8", JsonConvert.SerializeObject(body));

        protected static void Page(HttpListenerContext context, int status, string text) =>
            Reply(context, status, "text/html; charset=utf-8", "<!doctype html><meta charset=\"utf-8\"><p>" + WebUtility.HtmlEncode(text));

        private static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { } // the caller went away
        }

        public void Dispose()
        {
            try { _listener.Close(); }
            catch (Exception) { } // already closed
        }
    }
}
