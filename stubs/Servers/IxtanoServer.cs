// Stand-in for the real Ixtano product-data service, for tests and the example only.
using System.Net;

namespace Servers
{
    /// <summary>GET /menu and GET /organizations, each behind its own Bearer token (wrong: HTTP 401); serves data.json.</summary>
    public sealed class IxtanoServer : StandInServer
    {
        private readonly IxtanoSettings _settings;
        private readonly StandInData _data;

        internal IxtanoServer(IxtanoSettings settings, StandInData data)
        {
            _settings = settings;
            _data = data;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            var token = path == "/menu" ? _settings.MenuToken : path == "/organizations" ? _settings.OrganizationToken : null;
            if (context.Request.HttpMethod != "GET" || token == null)
                Json(context, 404, new { error = "not found" });
            else if (context.Request.Headers["Authorization"] != "Bearer " + token)
                Json(context, 401, new { error = "unauthorized" });
            else
                Json(context, 200, path == "/menu" ? _data.MenuItems : _data.Organizations);
        }
    }
}
