using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.ViewSession;
using JetBrains.Annotations;
using Plugin.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry.Serilog;
using Serilog;

namespace Plugin
{
    [UsedImplicitly]
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : IFrontPlugin
    {
        private readonly Stack<IDisposable> subscriptions;
        public EntryPoint()
        {
            subscriptions = new Stack<IDisposable>();
            try
            {
                InitializeComponents();
                ViewSession.Initialize();
                Ixtano.Main.Run(subscriptions);
                State.Main.Run(subscriptions);
                ShowStartInfo();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        private void ShowStartInfo()
        {
            try
            {
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    "iiko-ixtano", "0.5.66", "dev");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }


        private void InitializeComponents()
        {
            InitializeLogger();
            Ixtano.PluginContext.Initialize();
            State.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
    Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", "iiko-ixtano")
                .Enrich.WithProperty("SourceName", "plugin")
                .Enrich.WithProperty("ReleaseVersion", "0.5.66")
                .Enrich.WithProperty("ReleaseType", "dev")
                .WriteTo.Sentry(item =>
                {
                    item.Dsn = "https://PUBLIC_KEY@sentry.example/49";
                    item.SendDefaultPii = true;
                    item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 300;
                    item.Environment = "dev";
                    item.Release = "0.5.66";
                    item.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    item.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    AddIikoTags(item);
                }).WriteTo.IikoSink()
                .CreateLogger();
        }

        private static void AddIikoTags(SentrySerilogOptions item)
        {

            var terminal = PluginContext.Operations.GetHostTerminal();
            item.DefaultTags.Add("TerminalId", terminal?.Id.ToString());
            item.DefaultTags.Add("TerminalName", terminal?.Name);
            var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            item.DefaultTags.Add("TerminalsGroupId", terminalsGroup?.Id.ToString());
            item.DefaultTags.Add("TerminalsGroupName", terminalsGroup?.Name);
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            item.DefaultTags.Add("RestaurantName", restaurant?.Name);
            item.DefaultTags.Add("DepartmentCode", restaurant?.DepartmentCode);
            item.DefaultTags.Add("CompanyName", restaurant?.CompanyName);
            item.DefaultTags.Add("DepartmentId", restaurant?.DepartmentId.ToString());
        }
        public void Dispose()
        {
            try
            {
                Ixtano.Main.Stop();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(exception.Message, exception);
            }
            try
            {
                State.Main.Stop();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException)
            {
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(exception.Message, exception);
            }
            while (subscriptions.Any())
            {
                try
                {
                    subscriptions.Pop().Dispose();
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException)
                {
                }
                catch (Exception exception)
                {
                    PluginContext.Log.Error(exception.Message, exception);
                }
            }
            try
            {
                ViewSession.Shutdown();
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(exception.Message, exception);
            }
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
