/*
 * Issues PayMe receipt calls as JSON-RPC. Each public method names an RPC method and its params
 * and hands them to Call. Call numbers the request, posts it to the configured server with the
 * X-Auth header, and deserialises the reply envelope. A transport failure or an unreadable answer
 * returns null. An RPC error is logged but still returned inside the envelope, so callers must
 * check Data.Error themselves.
 */
using System;
using System.Net.Http;
using System.Threading;
using Clients.Common;
using Clients.PayMe.Interfaces;
using Clients.PayMe.Models;
using Newtonsoft.Json;
using Serilog;

namespace Clients.PayMe.Clients
{
    /// <summary>PayMe Subscribe API receipts (JSON-RPC over POST, header X-Auth: cash register id:password).</summary>
    public class ReceiptClient : IReceiptClient
    {
        /// <summary>
        /// Static and incremented with Interlocked, so calls from any instance or thread get
        /// distinct, increasing request ids within the process.
        /// </summary>
        private static long _requestId;
        private readonly IPayMeConfig _config;
        private readonly ILogger _logger;

        public ReceiptClient(IPayMeConfig config, ILogger logger)
        {
            _config = config;
            _logger = logger;
        }

        /// <summary>
        /// Converts the sum to tiyin with Math.Round's default banker's rounding: 12.34m gives
        /// 1234, and 150.005m gives 15000.5, which rounds to 15000.
        /// </summary>
        public PayMeResponse<ReceiptResult> CreateReceipt(string orderId, decimal sum, ReceiptDetail detail)
        {
            return Call<ReceiptResult>("receipts.create", new
            {
                amount = (long)Math.Round(sum * 100m),
                account = new { order_id = orderId },
                detail
            });
        }

        public PayMeResponse<SendResult> SendSmsInvoice(string receiptId, string phone)
        {
            return Call<SendResult>("receipts.send", new { id = receiptId, phone });
        }

        public PayMeResponse<CheckResult> CheckReceipt(string receiptId)
        {
            return Call<CheckResult>("receipts.check", new { id = receiptId });
        }

        public PayMeResponse<ReceiptResult> CancelReceipt(string receiptId)
        {
            return Call<ReceiptResult>("receipts.cancel", new { id = receiptId });
        }

        private PayMeResponse<T> Call<T>(string method, object parameters)
        {
            var request = new { id = Interlocked.Increment(ref _requestId), method, @params = parameters };
            // Server is the full RPC endpoint, and every method posts to that same address.
            var text = Http.Send(_logger, HttpMethod.Post, _config.Server, request,
                ("X-Auth", _config.CashRegisterId + ":" + _config.CashRegisterPassword));
            if (text == null)
            {
                return null;
            }
            try
            {
                var data = JsonConvert.DeserializeObject<RpcResponse<T>>(text);
                // DeserializeObject returns null for the JSON literal null; the ?. covers that
                // case, and the returned response then has a null Data.
                if (data?.Error != null)
                {
                    _logger.Warning("PayMe {Method}: ошибка {Code} {Message}", method, data.Error.Code, data.Error.Message);
                }
                return new PayMeResponse<T> { Data = data };
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "PayMe {Method}: неожиданный ответ {Body}", method, text);
                return null;
            }
        }
    }
}
