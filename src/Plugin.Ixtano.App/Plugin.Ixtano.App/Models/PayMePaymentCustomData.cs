/*
 * Payment data kept for a PayMe payment: its receipt id and the customer's phone.
 */
namespace Plugin.Ixtano.App.Models
{
	public class PayMePaymentCustomData
	{
		public string ReceiptId { get; set; }

		public string Phone { get; set; }
	}
}
