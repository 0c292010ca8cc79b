/*
 * Contract of the Click client: booleans report call success, and GetPaymentStatus returns null
 * when no payment is found.
 */
using Clients.Click.Models;

namespace Clients.Click.Interfaces
{
    public interface IMerchantClient
    {
        bool CreateInvoice(string phone, decimal sum, string merchantTransId);
        GetPaymentStatusResponse GetPaymentStatus(string merchantTransId);
        bool PaymentReversal(string paymentId);
        bool PaymentFiscalization(FiscalRequest request);
        string GetPayLink(decimal sum, string transactionParam);
    }
}
