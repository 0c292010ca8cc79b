using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Host;
using Servers;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>The plugin loaded by the in-memory host as iiko Front loads it, its settings pointing at the stand-in servers.</summary>
    public sealed class PluginFixture : IDisposable
    {
        private readonly StandInFixture _servers = new StandInFixture();

        public PluginFixture()
        {
            var configs = Path.Combine(Path.GetTempPath(), "ixtano-configs-" + Guid.NewGuid());
            Directory.CreateDirectory(configs);
            var click = Servers.Settings.Click;
            Write(configs, "ClickConfig", new { Server = Servers.ClickApiUrl, click.ServiceId, click.MerchantId, click.SecretKey, click.MerchantUserId });
            Write(configs, "PayMeConfig", new { Server = Servers.PayMeApiUrl, Servers.Settings.PayMe.CashRegisterId, CashRegisterPassword = Servers.Settings.PayMe.Password });
            Write(configs, "IxtanoConfig", new
            {
                Servers.MenuUrl, Servers.Settings.Ixtano.MenuToken, OrganizationUrl = Servers.OrganizationsUrl, Servers.Settings.Ixtano.OrganizationToken, TerminalId = "1001"
            });
            Host = FrontHost.CreateExample(configs, TextWriter.Null);
            Plugin = Host.LoadPlugin(typeof(EntryPoint));
        }

        public StandInServers Servers => _servers.Servers;

        public FrontHost Host { get; }

        /// <summary>
        /// Settable because a test that disposes and reloads the plugin stores the new instance
        /// here, so Dispose releases the live one.
        /// </summary>
        public IFrontPlugin Plugin { get; set; }

        public void Dispose()
        {
            Plugin.Dispose();
            _servers.Dispose();
        }

        public static T WaitFor<T>(Func<T> value, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            T result;
            // Calls value again every 200 ms until it differs from default(T) or the time runs
            // out; for bool this waits for true, for a reference type for non-null. On timeout the
            // last value fails the assertion below.
            while (Equals(result = value(), default(T)) && watch.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(200);
            }

            Assert.NotEqual(default(T), result);
            return result;
        }

        public bool Logged(string text)
        {
            // This is the same journal object the tests lock when they clear or count it.
            lock (Host.Journal)
            {
                return Host.Journal.Any(line => line.Contains(text));
            }
        }

        private static void Write(string directory, string name, object config) =>
            File.WriteAllText(Path.Combine(directory, name + ".json"), JsonConvert.SerializeObject(config));
    }

    [CollectionDefinition("plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
