/*
 * Wraps the Click merchant REST API. Each public call builds a path and an optional body and goes
 * through Call, which signs the request with a fresh Auth header, sends it through Http.Send and
 * returns the parsed JSON only when Click reports no error. The boolean methods just report
 * whether Call gave a non-null answer. GetPaymentStatus takes two round trips: it looks up the
 * payment id by the merchant transaction id, then reads that payment's status. GetPayLink only
 * builds a URL and sends no request.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Clients.Click.Enums;
using Clients.Click.Interfaces;
using Clients.Click.Models;
using Clients.Common;
using LazyCache;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Clients.Click.Clients
{
    /// <summary>Click merchant API (https://api.click.uz/v2/merchant): invoices, payment status, reversal, fiscal data.</summary>
    public class MerchantClient : IMerchantClient
    {
        private readonly IClickConfig _config;
        private readonly ILogger _logger;

        public MerchantClient(IClickConfig config, ILogger logger, IAppCache appCache)
        {
            _config = config;
            _logger = logger;
        }

        public bool CreateInvoice(string phone, decimal sum, string merchantTransId)
        {
            return Call(HttpMethod.Post, "/invoice/create", new
            {
                service_id = _config.ServiceId,
                amount = sum,
                phone_number = phone,
                merchant_trans_id = merchantTransId
            }) != null;
        }

        /// <summary>
        /// Returns null when neither day's lookup yields a payment_id or when the status request
        /// fails. Select is lazy and FirstOrDefault stops at the first non-null answer, so
        /// yesterday's request is sent only if today's one failed. Both dates use local time.
        /// </summary>
        public GetPaymentStatusResponse GetPaymentStatus(string merchantTransId)
        {
            // status_by_mti looks a payment up by the day it was created: today, or yesterday for one made just before midnight
            var byMti = new[] { DateTime.Now, DateTime.Now.AddDays(-1) }
                .Select(date => Call(HttpMethod.Get, $"/payment/status_by_mti/{_config.ServiceId}/{Uri.EscapeDataString(merchantTransId)}/{date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}", null))
                .FirstOrDefault(answer => answer != null);
            var paymentId = byMti?.Value<string>("payment_id");
            if (string.IsNullOrEmpty(paymentId))
            {
                return null;
            }

            var status = Call(HttpMethod.Get, $"/payment/status/{_config.ServiceId}/{paymentId}", null);
            if (status == null)
            {
                return null;
            }
            // A missing payment_status becomes -1, and every negative code, e.g. -5, collapses to
            // Error. Codes 0 to 2 are cast directly; a code such as 3 is cast as is and matches no
            // named member.
            var code = status.Value<int?>("payment_status") ?? -1;
            return new GetPaymentStatusResponse
            {
                PaymentId = paymentId,
                PaymentStatus = code < 0 ? PaymentStatus.Error : (PaymentStatus)code
            };
        }

        public bool PaymentReversal(string paymentId)
        {
            // A null paymentId makes Uri.EscapeDataString throw before any request is sent.
            return Call(HttpMethod.Delete, $"/payment/reversal/{_config.ServiceId}/{Uri.EscapeDataString(paymentId)}", null) != null;
        }

        public bool PaymentFiscalization(FiscalRequest request)
        {
            // long.TryParse fails on a null request, a null id or text such as "12a", so the
            // method returns false without calling Click; otherwise payment_id goes out as a JSON
            // number.
            if (!long.TryParse(request?.PaymentId, out var paymentId))
            {
                _logger.Error("Click: фискализация без корректного payment_id ({PaymentId})", request?.PaymentId);
                return false;
            }
            // The whole payment is declared as electronic money, with cash and card set to zero.
            return Call(HttpMethod.Post, "/payment/ofd_data/submit_items", new
            {
                service_id = _config.ServiceId,
                payment_id = paymentId,
                items = request.Items,
                received_ecash = request.Cash,
                received_cash = 0,
                received_card = 0
            }) != null;
        }

        public string GetPayLink(decimal sum, string transactionParam)
        {
            return Http.Origin(_config.Server) + "/services/pay"
                + "?service_id=" + _config.ServiceId
                + "&merchant_id=" + _config.MerchantId
                + "&amount=" + sum.ToString("0.##", CultureInfo.InvariantCulture)
                + "&transaction_param=" + Uri.EscapeDataString(transactionParam);
        }

        /// <summary>Sends one request; the answer when error_code is 0, otherwise null (logged).</summary>
        private JObject Call(HttpMethod method, string path, object body)
        {
            // The trailing slash is trimmed so that "…/merchant/" plus "/invoice/create" does not
            // produce a double slash.
            var url = _config.Server.TrimEnd('/') + path;
            // The header is rebuilt on every call, so each request carries a current timestamp.
            var text = Http.Send(_logger, method, url, body, ("Auth", AuthHeader()));
            if (text == null)
            {
                return null;
            }
            try
            {
                var answer = JObject.Parse(text);
                // An answer without error_code counts as success. JSON that is not an object, such
                // as an array, throws inside the try and ends as a logged null.
                var errorCode = answer.Value<int?>("error_code") ?? 0;
                if (errorCode == 0)
                {
                    return answer;
                }
                _logger.Warning("Click {Method} {Path}: error_code {ErrorCode} {ErrorNote}", method, path, errorCode, answer.Value<string>("error_note"));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Click {Method} {Path}: неожиданный ответ {Body}", method, path, text);
            }
            return null;
        }

        /// <summary>Auth: merchant_user_id:digest:timestamp, digest = sha1(timestamp + secret_key) in lowercase hex.</summary>
        private string AuthHeader()
        {
            // Whole seconds since the Unix epoch in UTC, as invariant digits. The same string is
            // hashed and also sent as the last header part.
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(timestamp + _config.SecretKey));
                // SHA-1 gives 20 bytes, which "x2" turns into 40 lowercase hex characters.
                var digest = string.Concat(hash.Select(b => b.ToString("x2")));
                return $"{_config.MerchantUserId}:{digest}:{timestamp}";
            }
        }
    }
}
