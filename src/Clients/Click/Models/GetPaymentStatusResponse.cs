/*
 * Result of GetPaymentStatus: Click's payment id and its mapped status.
 */
using Clients.Click.Enums;

namespace Clients.Click.Models
{
    public class GetPaymentStatusResponse
    {
        public string PaymentId { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
    }
}
