/*
 * Contract for PayMe receipt calls; each returns null on transport failure, otherwise the JSON-RPC
 * envelope with its Result or Error.
 */
using Clients.PayMe.Models;

namespace Clients.PayMe.Interfaces
{
    public interface IReceiptClient
    {
        PayMeResponse<ReceiptResult> CreateReceipt(string orderId, decimal sum, ReceiptDetail detail);
        PayMeResponse<SendResult> SendSmsInvoice(string receiptId, string phone);
        PayMeResponse<CheckResult> CheckReceipt(string receiptId);
        PayMeResponse<ReceiptResult> CancelReceipt(string receiptId);
    }
}
