/*
 * Wraps a payment's custom data of type T in a single Data property.
 */
namespace Plugin.Ixtano.App.Models
{
	public class PaymentCustomData<T>
	{
		public T Data { get; set; }
	}
}
