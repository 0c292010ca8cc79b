/*
 * Plugin-wide settings. Default waits five minutes for payment, while an instance made with new
 * has zero.
 */
using Plugin.Ixtano.App.Interfaces;

namespace Plugin.Ixtano.App.Models
{
	public class IxtanoPluginConfig : IIxtanoPluginConfig
	{
		public static IxtanoPluginConfig Default => new IxtanoPluginConfig { WaitingForPaymentInMinutes = 5 };

		public int WaitingForPaymentInMinutes { get; set; }
	}
}
