// Stand-in for the real Click, PayMe and Ixtano services, for tests and the example only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    /// <summary>The three stand-ins, started together in-process on the configured host and ports.</summary>
    public sealed class StandInServers : IDisposable
    {
        private readonly List<string> _sms = new List<string>();

        private StandInServers(ServerSettings settings, StandInData data)
        {
            Settings = settings;
            Click = new ClickServer(settings.Click, Sms);
            PayMe = new PayMeServer(settings.PayMe, Sms);
            Ixtano = new IxtanoServer(settings.Ixtano, data);
        }

        public ServerSettings Settings { get; }
        public ClickServer Click { get; }
        public PayMeServer PayMe { get; }
        public IxtanoServer Ixtano { get; }

        /// <summary>Every "SMS to phone: link" line the stand-ins wrote, oldest first.</summary>
        public IReadOnlyList<string> SmsLines { get { lock (_sms) return _sms.ToList(); } }

        /// <summary>What the plugin's settings take: Click Server, PayMe Server, Ixtano MenuUrl and OrganizationUrl.</summary>
        public string ClickApiUrl => Click.Origin + "/v2/merchant";
        public string PayMeApiUrl => PayMe.Origin + "/api";
        public string MenuUrl => Ixtano.Origin + "/menu";
        public string OrganizationsUrl => Ixtano.Origin + "/organizations";

        /// <summary>Starts with servers.json and data.json (by default those beside Servers.exe).</summary>
        public static StandInServers Start(string settingsPath = null, string dataPath = null) =>
            Start(ServerSettings.Load(settingsPath), StandInData.Load(dataPath));

        public static StandInServers Start(ServerSettings settings, StandInData data)
        {
            var servers = new StandInServers(settings, data);
            try
            {
                servers.Click.Start(settings.Host, settings.Click.Port);
                servers.PayMe.Start(settings.Host, settings.PayMe.Port);
                servers.Ixtano.Start(settings.Host, settings.Ixtano.Port);
                return servers;
            }
            catch
            {
                servers.Dispose();
                throw;
            }
        }

        private void Sms(string phone, string link)
        {
            var line = $"SMS to {phone}: {link}";
            lock (_sms) _sms.Add(line);
            Console.WriteLine(line);
        }

        public void Dispose()
        {
            Click.Dispose();
            PayMe.Dispose();
            Ixtano.Dispose();
        }
    }
}
