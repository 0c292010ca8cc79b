// Stand-in for the Sentry.Serilog package, which no package registry serves: a Serilog sink that hands on to
// the Sentry SDK, with the options the plugin sets.
using System;
using System.Collections.Generic;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;
        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    internal sealed class SentrySink : ILogEventSink, IDisposable
    {
        private readonly SentrySerilogOptions _options;
        private readonly IDisposable _sdk;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options;
            _sdk = SentrySdk.Init(options);
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= _options.MinimumEventLevel)
            {
                // Fatal is sent as SentryLevel.Error here, where Sentry.Serilog sends Fatal as
                // Fatal.
                var sentryEvent = new SentryEvent(logEvent.Exception)
                {
                    Message = message,
                    Level = logEvent.Level >= LogEventLevel.Error ? SentryLevel.Error : SentryLevel.Warning
                };
                SentrySdk.CaptureEvent(sentryEvent);
            }
            else if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
            {
                // An Error breadcrumb is marked Warning here, where Sentry.Serilog marks it Error.
                SentrySdk.AddBreadcrumb(message, level: logEvent.Level >= LogEventLevel.Warning ? BreadcrumbLevel.Warning : BreadcrumbLevel.Info);
            }
        }

        public void Dispose() => _sdk.Dispose();
    }
}

namespace Serilog
{
    using Sentry.Serilog;

    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration, Action<SentrySerilogOptions> configureOptions)
        {
            var options = new SentrySerilogOptions();
            configureOptions(options);
            return loggerConfiguration.Sink(new SentrySink(options));
        }
    }
}
