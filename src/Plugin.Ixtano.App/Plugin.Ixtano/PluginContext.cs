/*
 * Service locator for the plugin. Initialize builds a Ninject kernel from PluginContextModule, and
 * every property resolves its service from that kernel each time it is read. Initialize has to run
 * before any property is used, since _controller is null until then. Whether a read gives a shared
 * instance or a new one depends on the module's bindings.
 */
using Awesome.Iiko.ViewSession;
using Clients.Click.Interfaces;
using Clients.Ixtano.Interfaces;
using Clients.PayMe.Interfaces;
using LazyCache;
using Ninject;
using Plugin.Ixtano.App.DependencyInjection.Modules;
using Plugin.Ixtano.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin.Ixtano
{
	public static class PluginContext
	{
		/// <summary>
		/// Null until Initialize runs. Calling Initialize again replaces the controller, so later
		/// reads resolve from the new kernel.
		/// </summary>
		private static NinjectController _controller;

		public static void Initialize()
		{
			_controller = new NinjectController(new PluginContextModule());
		}

		public static IOperationService Operations => Get<IOperationService>();

		public static INotificationService Notifications => Get<INotificationService>();

		public static IPluginIntegrationService Integration => Get<IPluginIntegrationService>();

		public static ICredentials Credentials => Get<ICredentials>();

		public static IAppCache AppCache => Get<IAppCache>();

		public static IViewSession ViewSession => Get<IViewSession>();

		public static IMerchantClient MerchantClient => Get<IMerchantClient>();

		public static IReceiptClient ReceiptClient => Get<IReceiptClient>();

		public static IMenuItemsClient MenuItemsClient => Get<IMenuItemsClient>();

		public static IOrganizationClient OrganizationClient => Get<IOrganizationClient>();

		public static IIxtanoPluginConfig IxtanoPluginConfig => Get<IIxtanoPluginConfig>();

		public static IPayMeConfig PayMeConfig => Get<IPayMeConfig>();

		private static T Get<T>()
		{
			return _controller.Kernel.Get<T>();
		}
	}
}
