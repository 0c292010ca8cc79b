// Stand-in for the real Click, PayMe and Ixtano services, for tests and the example only.
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>servers.json: where each stand-in listens and the credentials it accepts.</summary>
    public class ServerSettings
    {
        public string Host { get; set; } = "127.0.0.1";
        public ClickSettings Click { get; set; } = new ClickSettings();
        public PayMeSettings PayMe { get; set; } = new PayMeSettings();
        public IxtanoSettings Ixtano { get; set; } = new IxtanoSettings();

        /// <summary>From the file, by default servers.json beside Servers.exe.</summary>
        public static ServerSettings Load(string path = null) =>
            JsonConvert.DeserializeObject<ServerSettings>(File.ReadAllText(path ?? BesideExe("servers.json")));

        /// <summary>Gives every service a free port (for runs side by side) and returns these settings.</summary>
        public ServerSettings WithFreePorts()
        {
            Click.Port = FreePort();
            PayMe.Port = FreePort();
            Ixtano.Port = FreePort();
            return this;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static string BesideExe(string file) => Path.Combine(Path.GetDirectoryName(typeof(ServerSettings).Assembly.Location), file);
    }

    public class ClickSettings
    {
        public int Port { get; set; }
        public int ServiceId { get; set; }
        public int MerchantId { get; set; }
        public int MerchantUserId { get; set; }
        public string SecretKey { get; set; }
    }

    public class PayMeSettings
    {
        public int Port { get; set; }
        public string CashRegisterId { get; set; }
        public string Password { get; set; }
    }

    public class IxtanoSettings
    {
        public int Port { get; set; }
        public string MenuToken { get; set; }
        public string OrganizationToken { get; set; }
    }

    /// <summary>data.json: what the Ixtano stand-in serves, as read.</summary>
    public class StandInData
    {
        public JArray MenuItems { get; set; } = new JArray();
        public JArray Organizations { get; set; } = new JArray();

        /// <summary>From the file, by default data.json beside Servers.exe.</summary>
        public static StandInData Load(string path = null) =>
            JsonConvert.DeserializeObject<StandInData>(File.ReadAllText(path ?? ServerSettings.BesideExe("data.json")));
    }
}
