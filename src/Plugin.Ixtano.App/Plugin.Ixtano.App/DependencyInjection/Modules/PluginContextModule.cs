/*
 * Registers the plugin's services with Ninject: front API objects read from the static plugin
 * context, a shared cache and view session, cached configurations that expire, and the Click,
 * PayMe and Ixtano clients. Load runs the three service groups after the common bindings. The
 * config bindings go through PluginContext.AppCache rather than through the IAppCache bound here.
 */
using Clients.Ixtano.Clients;
using Clients.Ixtano.Interfaces;
using Clients.Click.Clients;
using Clients.Click.Interfaces;
using Clients.PayMe.Clients;
using Clients.PayMe.Interfaces;
using LazyCache;
using Ninject.Modules;
using Plugin.Ixtano.App.Helpers.Config;
using Plugin.Ixtano.App.Interfaces;
using Plugin.Ixtano.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin.Ixtano.App.DependencyInjection.Modules
{
	public class PluginContextModule : NinjectModule
	{
		public override void Load()
		{
			Bind<Serilog.ILogger>().ToMethod(context => Serilog.Log.Logger);
			Bind<IAppCache>()
				.ToMethod(context => new CachingService())
				.InSingletonScope();
			// These ToMethod bindings have no scope, so each resolution reads the current
			// PluginContext value again.
			Bind<ILog>().ToMethod(context => Resto.Front.Api.PluginContext.Log);
			Bind<ICredentials>().ToMethod(context => Resto.Front.Api.PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER"));

			Bind<System.IServiceProvider>()
				.ToMethod(context => Resto.Front.Api.PluginContext.Services);
			Bind<IOperationService>().ToMethod(context => Resto.Front.Api.PluginContext.Operations);
			Bind<INotificationService>().ToMethod(context => Resto.Front.Api.PluginContext.Notifications);
			Bind<IPluginIntegrationService>().ToMethod(context => Resto.Front.Api.PluginContext.Integration);

			Kernel.Bind<Awesome.Iiko.ViewSession.IViewSession>()
				.ToMethod(context => new Awesome.Iiko.ViewSession.ViewSession(default(Awesome.Iiko.ViewSession.Enums.ProcessAttachingType)))
				.InSingletonScope();


			#region Configs 
			Kernel.Bind<IIxtanoPluginConfig>()
				.ToMethod(context =>
				{
					// GetOrAdd keeps the loaded config for one minute from when it is first added.
					// Requests inside that window get the cached instance, and the first request
					// after it expires calls Load again.
					return PluginContext.AppCache.GetOrAdd("IxtanoPluginConfig", new IxtanoPluginConfigLoader().Load, System.DateTimeOffset.Now.AddMinutes(1));
				});
			#endregion

			ClickServicesLoad();
			PayMeServicesLoad();
			IxtanoServicesLoad();
		}

		private void ClickServicesLoad()
		{
			Kernel.Bind<IClickConfig>().ToMethod(context =>
			{
				return PluginContext.AppCache.GetOrAdd("ClickConfig", new ClickConfigLoader().Load, System.DateTimeOffset.Now.AddMinutes(1));
			});
			// The merchant and receipt clients are singletons, while the menu and organization
			// clients at the end are created anew on each resolution.
			Kernel.Bind<IMerchantClient>().To<MerchantClient>().InSingletonScope();
		}
		private void PayMeServicesLoad()
		{
			Kernel.Bind<IPayMeConfig>().ToMethod(context =>
			{
				return PluginContext.AppCache.GetOrAdd("PayMeConfig", new PayMeConfigLoader().Load, System.DateTimeOffset.Now.AddMinutes(1));
			});
			Kernel.Bind<IReceiptClient>().To<ReceiptClient>().InSingletonScope();
		}

		private void IxtanoServicesLoad()
		{
			Kernel.Bind<IIxtanoConfig>().ToMethod(context =>
			{
				return PluginContext.AppCache.GetOrAdd("IxtanoConfig", new IxtanoConfigLoader().Load, System.DateTimeOffset.Now.AddMinutes(1));
			});
			Kernel.Bind<IMenuItemsClient>().To<MenuItemsClient>();
			Kernel.Bind<IOrganizationClient>().To<OrganizationClient>();
		}
	}
}
