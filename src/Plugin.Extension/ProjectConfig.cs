/*
 * Holds compile-time constants for the plugin: licence module id, user PIN, error-reporting and
 * log-collector endpoints, and release and naming metadata.
 */
namespace Plugin.Extension
{
    public static class Consts
    {
        public const int    PluginLicenseModuleId = 21016318;
        public const string IikoUserPin           = "<iiko-user-pin>";
        public const string SentryDsn             = "https://<sentry-public-key>@sentry.braleria.example/49";
        public const string ElkUrl                = "https://crm4rest.elk.braleria.example";
        /// <summary>
        /// These are const fields, so their values are copied into any referencing assembly when it
        /// is compiled.
        /// </summary>
        public const string ReleaseVersion        = "0.5.66";
        public const string ReleaseType           = "dev";
        public const string ProjectName           = "iiko-ixtano";
        public const string SourceName            = "plugin";
        public const string PluginName            = "IxtanoPlugin";
    }
}
