/*
 * Exposes the payment wait time in minutes, readable and writable.
 */
namespace Plugin.Ixtano.App.Interfaces
{
	public interface IIxtanoPluginConfig
	{
		int WaitingForPaymentInMinutes { get; set; }
	}
}
