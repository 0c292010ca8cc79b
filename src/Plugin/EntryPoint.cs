/*
 * Runs the plugin's lifecycle inside the front-terminal host. The constructor builds a Serilog
 * logger that writes to Sentry and to a host sink, initializes the view session and both plugin
 * contexts, then starts the Ixtano and State modules with a shared subscription stack. Dispose
 * reverses this: it stops both modules, disposes the stacked subscriptions newest first, shuts
 * down the view session and flushes the logger. Errors in either phase go to the host log and are
 * not rethrown.
 */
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
        /// <summary>
        /// Handed to Ixtano.Main and State.Main through Run. It is a stack so Dispose releases the
        /// most recently pushed item first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions;
        public EntryPoint()
        {
            subscriptions = new Stack<IDisposable>();
            // An exception skips every later step, for example both Run calls if logger setup
            // fails. It is logged and the constructor still completes.
            try
            {
                // Runs before the modules start, so the logger and both contexts are ready when
                // Run is called.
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
                // Logged at Warning so it reaches MinimumEventLevel and is sent to Sentry as an
                // event, not only as a breadcrumb.
                Log.Warning("Start project:{ProjectName}, version:{ReleaseVersion}, env:{ReleaseType}",
                    Consts.ProjectName, Consts.ReleaseVersion, Consts.ReleaseType);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }


        private void InitializeComponents()
        {
            // The logger comes first. While it is being configured, AddIikoTags queries the host
            // through PluginContext.Operations.
            InitializeLogger();
            Ixtano.PluginContext.Initialize();
            State.PluginContext.Initialize();
        }

        private static void InitializeLogger()
        {
    Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProjectName", Consts.ProjectName)
                .Enrich.WithProperty("SourceName", Consts.SourceName)
                .Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
                .Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
                .WriteTo.Sentry(options =>
                {
                    options.Dsn = "https://PUBLIC_KEY@sentry.example/49";
                    options.SendDefaultPii = true;
                    options.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    options.MaxBreadcrumbs = 300;
                    options.Environment = Consts.ReleaseType;
                    options.Release = Consts.ReleaseVersion;
                    // Information and above are kept as breadcrumbs, up to 300 of them, while only
                    // Warning and above become Sentry events.
                    options.MinimumBreadcrumbLevel = Serilog.Events.LogEventLevel.Information;
                    options.MinimumEventLevel = Serilog.Events.LogEventLevel.Warning;
                    // The tags are read once, when the logger is created, so later changes to the
                    // terminal or restaurant are not reflected.
                    AddIikoTags(options);
                }).WriteTo.IikoSink()
                .CreateLogger();
        }

        /// <summary>
        /// Any lookup may return null. The null-conditional operators then store a null tag value
        /// instead of throwing.
        /// </summary>
        private static void AddIikoTags(SentrySerilogOptions options)
        {

            var terminal = PluginContext.Operations.GetHostTerminal();
            options.DefaultTags.Add("TerminalId", terminal?.Id.ToString());
            options.DefaultTags.Add("TerminalName", terminal?.Name);
            var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            options.DefaultTags.Add("TerminalsGroupId", terminalsGroup?.Id.ToString());
            options.DefaultTags.Add("TerminalsGroupName", terminalsGroup?.Name);
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            options.DefaultTags.Add("RestaurantName", restaurant?.Name);
            options.DefaultTags.Add("DepartmentCode", restaurant?.DepartmentCode);
            options.DefaultTags.Add("CompanyName", restaurant?.CompanyName);
            options.DefaultTags.Add("DepartmentId", restaurant?.DepartmentId.ToString());
        }
        public void Dispose()
        {
            try
            {
                // Each step has its own try, so one failure does not stop the rest.
                // InvalidComObjectException is ignored silently, and other exceptions are logged.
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
            // Pop removes the item before Dispose runs, so an item whose Dispose throws is not
            // retried and the loop still ends.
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
            // Comes after every teardown step so that their logged errors are flushed too. The
            // final message below is written only to the host log.
            Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
