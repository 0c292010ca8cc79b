/*
 * Payment data kept for a Click payment: its payment id and the customer's phone.
 */
namespace Plugin.Ixtano.App.Models
{
	public class ClickPaymentCustomData
	{
		public string PaymentId { get; set; }

		public string Phone { get; set; }
	}
}
