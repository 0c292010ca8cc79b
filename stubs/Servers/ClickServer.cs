// Stand-in for the real Click merchant API and pay page, for tests and the example only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class ClickPayment
    {
        public long PaymentId { get; internal set; }
        public string MerchantTransId { get; internal set; }
        public decimal Amount { get; internal set; }
        public int Status { get; internal set; } // payment_status: 2 confirmed, -1 reversed
        public DateTime Created { get; set; } = DateTime.Today; // the day status_by_mti looks the payment up by
    }

    public class FiscalSubmission
    {
        public long PaymentId { get; internal set; }
        public long ReceivedEcash { get; internal set; }
        public JArray Items { get; internal set; } // as the client sent them
    }

    /// <summary>
    /// /v2/merchant/... checks the Auth header "merchant_user_id:sha1(timestamp + secret_key):timestamp" and service_id;
    /// /services/pay is the guest's pay page. Business errors answer HTTP 200 with a negative error_code, as Click does.
    /// Click's docs do not show the answer to a bad Auth header: here HTTP 401 with error_code -1 (Click's code for a
    /// failed signature). Codes: -1 bad Auth, -5 unknown service or payment, -8 bad request, -9 payment reversed.
    /// </summary>
    public sealed class ClickServer : StandInServer
    {
        public const int Confirmed = 2, Reversed = -1;
        private readonly ClickSettings _settings;
        private readonly Action<string, string> _sms;
        private readonly object _lock = new object();
        private readonly Dictionary<string, decimal> _invoiced = new Dictionary<string, decimal>(); // merchant_trans_id: amount
        private readonly List<ClickPayment> _payments = new List<ClickPayment>();
        private readonly List<FiscalSubmission> _fiscal = new List<FiscalSubmission>();
        private long _lastId = 3000000;

        internal ClickServer(ClickSettings settings, Action<string, string> sms)
        {
            _settings = settings;
            _sms = sms;
        }

        public IReadOnlyList<ClickPayment> Payments { get { lock (_lock) return _payments.ToList(); } }
        public IReadOnlyList<FiscalSubmission> FiscalSubmissions { get { lock (_lock) return _fiscal.ToList(); } }

        public string PayLink(decimal amount, string merchantTransId) =>
            $"{Origin}/services/pay?service_id={_settings.ServiceId}&merchant_id={_settings.MerchantId}" +
            $"&amount={amount.ToString("0.##", CultureInfo.InvariantCulture)}&transaction_param={Uri.EscapeDataString(merchantTransId)}";

        /// <summary>The guest pays (the confirmed payment if there is one already); the amount defaults to the last invoice's.</summary>
        public ClickPayment Pay(string merchantTransId, decimal? amount = null)
        {
            lock (_lock)
            {
                var paid = _payments.LastOrDefault(p => p.MerchantTransId == merchantTransId && p.Status == Confirmed);
                if (paid != null) return paid;
                var sum = amount ?? (_invoiced.TryGetValue(merchantTransId, out var invoiced) ? invoiced
                    : throw new InvalidOperationException("No amount for " + merchantTransId));
                _payments.Add(paid = new ClickPayment { PaymentId = ++_lastId, MerchantTransId = merchantTransId, Amount = sum, Status = Confirmed });
                return paid;
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/services/pay")
            {
                var q = request.QueryString;
                var amount = 0m;
                var ok = q["service_id"] == _settings.ServiceId.ToString() && q["merchant_id"] == _settings.MerchantId.ToString()
                    && !string.IsNullOrWhiteSpace(q["transaction_param"])
                    && decimal.TryParse(q["amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) && amount > 0;
                // Opening the link pays at once, with no card or login asked, unlike Click's pay
                // page.
                Page(context, ok ? 200 : 400, ok ? $"Click (stand-in): payment {Pay(q["transaction_param"], amount).PaymentId} is done" : "Click (stand-in): wrong link");
                return;
            }
            var parts = path.StartsWith("/v2/merchant/") ? path.Substring(13).Split('/') : new string[0];
            if (parts.Length < 2)
                Json(context, 404, Error(-8, "Unknown method"));
            else if (!Authorized(request.Headers["Auth"]))
                Json(context, 401, Error(-1, "Authorization failed"));
            else
            {
                var body = request.HttpMethod == "POST" ? JObject.Parse(ReadBody(context)) : new JObject();
                var service = body.Value<string>("service_id") ?? (parts.Length > 2 ? parts[2] : null);
                var route = request.HttpMethod + " " + string.Join("/", parts.Take(2)) + " " + parts.Length;
                object answer;
                lock (_lock)
                {
                    answer = service != _settings.ServiceId.ToString() ? Error(-5, "Unknown service_id")
                        : route == "POST invoice/create 2" ? CreateInvoice(body)
                        : route == "GET payment/status_by_mti 5" ? StatusByMti(Uri.UnescapeDataString(parts[3]), parts[4])
                        : route == "GET payment/status 4" ? Status(Find(parts[3]))
                        : route == "DELETE payment/reversal 4" ? Reverse(Find(parts[3]))
                        : route == "POST payment/ofd_data 3" && parts[2] == "submit_items" ? SubmitItems(body)
                        : Error(-8, "Unknown method");
                }
                Json(context, 200, answer);
            }
        }

        private bool Authorized(string header)
        {
            var parts = (header ?? "").Split(':');
            using (var sha1 = SHA1.Create())
                return parts.Length == 3 && parts[0] == _settings.MerchantUserId.ToString()
                    && parts[1] == string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(parts[2] + _settings.SecretKey)).Select(b => b.ToString("x2")));
        }

        private static object Error(int code, string note) => new { error_code = code, error_note = note };

        private ClickPayment Find(string paymentId) => _payments.FirstOrDefault(p => p.PaymentId.ToString() == paymentId);

        private object CreateInvoice(JObject body)
        {
            var amount = body.Value<decimal?>("amount") ?? 0;
            var phone = body.Value<string>("phone_number");
            var transId = body.Value<string>("merchant_trans_id");
            if (amount <= 0 || string.IsNullOrWhiteSpace(phone) || string.IsNullOrWhiteSpace(transId))
                return Error(-8, "amount, phone_number and merchant_trans_id are required");
            _invoiced[transId] = amount;
            // Here the invoice reaches the phone only as a text with the pay link, sent through
            // the sms delegate.
            _sms(phone, PayLink(amount, transId));
            return new { error_code = 0, error_note = "Success", invoice_id = ++_lastId };
        }

        private object StatusByMti(string transId, string day)
        {
            var payment = _payments.LastOrDefault(p => p.MerchantTransId == transId && p.Created.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) == day);
            return payment == null ? Error(-5, "Payment not found")
                : new { error_code = 0, error_note = "Success", payment_id = payment.PaymentId, merchant_trans_id = transId };
        }

        private object Status(ClickPayment payment) => payment == null ? Error(-5, "Payment not found")
            : new { error_code = 0, error_note = "Success", payment_id = payment.PaymentId, payment_status = payment.Status };

        private object Reverse(ClickPayment payment)
        {
            if (payment == null || payment.Status == Reversed) return Error(payment == null ? -5 : -9, "No confirmed payment to reverse");
            payment.Status = Reversed;
            return new { error_code = 0, error_note = "Success", payment_id = payment.PaymentId };
        }

        private object SubmitItems(JObject body)
        {
            var payment = Find(body.Value<string>("payment_id"));
            if (payment == null || payment.Status != Confirmed) return Error(payment == null ? -5 : -9, "No confirmed payment");
            if (_fiscal.Any(f => f.PaymentId == payment.PaymentId)) return Error(-8, "Already fiscalized");
            var items = body["items"] as JArray ?? new JArray();
            var bad = items.Count == 0 ? (JToken)"no items" : items.FirstOrDefault(item => !Complete(item as JObject));
            if (bad != null) return Error(-8, "Incomplete item: " + bad.ToString(Newtonsoft.Json.Formatting.None));
            _fiscal.Add(new FiscalSubmission { PaymentId = payment.PaymentId, ReceivedEcash = body.Value<long?>("received_ecash") ?? 0, Items = items });
            return Error(0, "Success");
        }

        // the fields Click marks mandatory; SPIC is the 17-digit IKPU, CommissionInfo needs TIN or PINFL
        private static bool Complete(JObject item) =>
            item != null && !string.IsNullOrWhiteSpace(item.Value<string>("Name")) && !string.IsNullOrWhiteSpace(item.Value<string>("PackageCode"))
            && (item.Value<string>("SPIC") ?? "").Length == 17 && item.Value<string>("SPIC").All(char.IsDigit)
            && item["Price"] != null && item["Amount"] != null && item["VAT"] != null && item["VATPercent"] != null
            && item["CommissionInfo"] is JObject tin && !string.IsNullOrWhiteSpace(tin.Value<string>("TIN") ?? tin.Value<string>("PINFL"));
    }
}
