/*
 * Copies the host's operation and notification services into static properties once; both stay
 * null until Initialize runs.
 */
using Resto.Front.Api;

namespace Plugin.State
{
	public static class PluginContext
	{
		public static IOperationService Operations { get; private set; }

		public static INotificationService Notifications { get; private set; }

		public static void Initialize()
		{
			Operations = Resto.Front.Api.PluginContext.Operations;
			Notifications = Resto.Front.Api.PluginContext.Notifications;
		}
	}
}
