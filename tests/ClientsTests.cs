using System;
using System.IO;
using System.Net;
using Clients.Click.Clients;
using Clients.Click.Models;
using Clients.Ixtano.Clients;
using Clients.Ixtano.Models;
using LazyCache;
using Servers;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>The stand-in servers, started once for the class on free ports of 127.0.0.1.</summary>
    public sealed class StandInFixture : IDisposable
    {
        public StandInFixture()
        {
            // WithFreePorts replaces the ports read from servers.json before Start, so these
            // servers and the set PluginFixture starts through its own StandInFixture do not
            // clash.
            Servers = StandInServers.Start(ServerSettings.Load(Find("servers.json")).WithFreePorts(), StandInData.Load(Find("data.json")));
        }

        public StandInServers Servers { get; }

        public void Dispose() => Servers.Dispose();

        // beside the test assembly when the build copied it there, else in stubs/Servers of the checkout
        private static string Find(string file)
        {
            // Checks each ancestor of the base directory in turn, up to the root, and tries the
            // plain path before stubs/Servers at each level; if no level has the file, it throws
            // FileNotFoundException.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                foreach (var candidate in new[] { Path.Combine(dir.FullName, file), Path.Combine(dir.FullName, "stubs", "Servers", file) })
                {
                    if (File.Exists(candidate)) return candidate;
                }
            }
            throw new FileNotFoundException(file);
        }
    }

    public class ClientsTests : IClassFixture<StandInFixture>
    {
        private readonly StandInServers _servers;

        public ClientsTests(StandInFixture fixture) => _servers = fixture.Servers;

        private MerchantClient Click(string secret)
        {
            var s = _servers.Settings.Click;
            return new MerchantClient(new ClickConfig
            {
                Server = _servers.ClickApiUrl, ServiceId = s.ServiceId, MerchantId = s.MerchantId,
                MerchantUserId = s.MerchantUserId, SecretKey = secret
            }, Serilog.Core.Logger.None, new CachingService());
        }

        private IxtanoConfig IxtanoConfig(string token) => new IxtanoConfig
        {
            MenuUrl = _servers.MenuUrl, MenuToken = token,
            OrganizationUrl = _servers.OrganizationsUrl, OrganizationToken = token,
            TerminalId = "1001"
        };

        // the guest opening a payment link
        internal static HttpStatusCode Open(string link)
        {
            // WebRequest throws WebException for error statuses such as 401 or 404, and the filter
            // returns their status code; a failure with no HTTP response, such as a refused
            // connection, still propagates.
            try
            {
                using (var response = (HttpWebResponse)WebRequest.Create(link).GetResponse()) return response.StatusCode;
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                return response.StatusCode;
            }
        }

        [Fact]
        public void Wrong_credentials_are_refused()
        {
            Assert.False(Click("wrong-secret").CreateInvoice("998901112233", 1000m, Guid.NewGuid().ToString()));

            var config = IxtanoConfig("wrong-token");
            Assert.Empty(new MenuItemsClient(config, Serilog.Core.Logger.None, new CachingService()).GetMenuItems());
            Assert.Null(new OrganizationClient(config, Serilog.Core.Logger.None, new CachingService()).GetOrganization());
            Assert.DoesNotContain(_servers.SmsLines, line => line.Contains("amount=1000&"));
        }
    }
}
