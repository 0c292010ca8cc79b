// Stand-in for the real Click, PayMe and Ixtano services, for tests and the example only.
using System;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main()
        {
            using (var servers = StandInServers.Start())
            {
                Console.WriteLine("Stand-in servers (not the real services):");
                Console.WriteLine($"  Click  merchant API {servers.ClickApiUrl}, pay page {servers.Click.Origin}/services/pay");
                Console.WriteLine($"  PayMe  receipts API {servers.PayMeApiUrl}, checkout {servers.PayMe.Origin}/<receipt id>");
                Console.WriteLine($"  Ixtano menu {servers.MenuUrl}, organizations {servers.OrganizationsUrl}");
                Console.WriteLine("Enter, Ctrl+C or end of input stops them.");

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                new Thread(() =>
                {
                    Console.ReadLine();
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.Wait();
            }
            return 0;
        }
    }
}
