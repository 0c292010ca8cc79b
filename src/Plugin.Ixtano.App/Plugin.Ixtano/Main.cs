/*
 * Starts the plugin's features in a fixed order: the Click and PayMe payment processors, their
 * call-center counterparts, a screen-change handler and three settings buttons in the plugins
 * menu. Each registration's disposable is pushed onto the caller's stack for later disposal, and
 * Stop closes the shared view session.
 */
using System;
using System.Collections.Generic;
using Plugin.Ixtano.App.Handlers;
using Plugin.Ixtano.App.Processors.Click;
using Plugin.Ixtano.App.Processors.PayMe;
using Plugin.Ixtano.App.Wpf.Views.Configs;
using Resto.Front.Api.UI;

namespace Plugin.Ixtano
{
	public static class Main
	{
		public static void Run(Stack<IDisposable> subscriptions)
		{
			foreach (var register in new Func<IDisposable>[]
			{
				ClickPaymentProcessor.Register,
				PayMePaymentProcessor.Register,
				ClickCallCenterPaymentProcessor.Register,
				PayMeCallCenterPaymentProcessor.Register,
				() => new ScreenChangeHandler(),
				() => AddSettingsButton("Ixtano: настройки Ixtano", viewManager => new IxtanoConfiguratorView(viewManager)),
				() => AddSettingsButton("Ixtano: настройки Click", viewManager => new ClickConfiguratorView(viewManager)),
				() => AddSettingsButton("Ixtano: настройки PayMe", viewManager => new PayMeConfiguratorView(viewManager))
			})
			{
				var subscription = register();
				// A registration that returns null leaves nothing to dispose and is skipped.
				if (subscription != null)
				{
					subscriptions.Push(subscription);
				}
			}
		}

		public static void Stop()
		{
			PluginContext.ViewSession.Close();
		}

		private static IDisposable AddSettingsButton(string caption, Func<IViewManager, object> view)
		{
			// Each press builds the view with the view manager supplied by the button event and
			// shows it through the shared view session.
			return PluginContext.Integration.AddButtonToPluginsMenu(caption, button => PluginContext.ViewSession.ShowView(() => view(button.vm)));
		}
	}
}
