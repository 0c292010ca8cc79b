// Stand-in for the real PayMe Subscribe API (receipts) and checkout page, for tests and the example only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class PayMeReceipt
    {
        public string Id { get; internal set; }
        public long Amount { get; internal set; }
        public JObject Account { get; internal set; }
        public JToken Detail { get; internal set; }
        public int State { get; internal set; } // 0 waiting, 4 paid, 50 cancelled
        public long CreateTime { get; internal set; }
        public long PayTime { get; internal set; }
        public long CancelTime { get; internal set; }
    }

    /// <summary>
    /// JSON-RPC on POST /api with X-Auth "cash register id:password" (wrong: error -32504, as PayMe answers);
    /// GET /{receipt id} is the guest's checkout page. receipts.cancel cancels at once (state 50), where the real
    /// service may first queue a paid receipt (state 21). Unknown receipt or bad params: -32602; unknown method: -32601.
    /// </summary>
    public sealed class PayMeServer : StandInServer
    {
        public const int Wait = 0, Paid = 4, Cancelled = 50;
        private readonly PayMeSettings _settings;
        private readonly Action<string, string> _sms;
        private readonly object _lock = new object();
        private readonly List<PayMeReceipt> _receipts = new List<PayMeReceipt>();

        internal PayMeServer(PayMeSettings settings, Action<string, string> sms)
        {
            _settings = settings;
            _sms = sms;
        }

        public IReadOnlyList<PayMeReceipt> Receipts { get { lock (_lock) return _receipts.ToList(); } }

        /// <summary>The guest pays a waiting receipt; false when it is unknown or cancelled.</summary>
        public bool Pay(string receiptId)
        {
            lock (_lock)
            {
                var receipt = _receipts.FirstOrDefault(r => r.Id == receiptId);
                if (receipt?.State == Wait)
                {
                    receipt.State = Paid;
                    receipt.PayTime = Now();
                }
                return receipt != null && receipt.State != Cancelled;
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            if (request.HttpMethod == "GET" && path.Length > 0 && path != "api")
            {
                // Opening the checkout link pays the receipt at once, with no card asked, unlike
                // PayMe's checkout page.
                var paid = Pay(path);
                Page(context, paid ? 200 : 404, $"PayMe (stand-in): receipt {path} " + (paid ? "is paid" : "cannot be paid"));
                return;
            }
            if (request.HttpMethod != "POST" || path != "api")
            {
                Page(context, 404, "PayMe (stand-in): not found");
                return;
            }
            var call = JObject.Parse(ReadBody(context));
            try
            {
                if (request.Headers["X-Auth"] != _settings.CashRegisterId + ":" + _settings.Password)
                    throw new RpcException(-32504, "Insufficient privileges");
                object result;
                lock (_lock) result = Dispatch(call.Value<string>("method"), call["params"] as JObject ?? new JObject());
                Json(context, 200, new { jsonrpc = "2.0", id = call["id"], result });
            }
            catch (RpcException e)
            {
                Json(context, 200, new { jsonrpc = "2.0", id = call["id"], error = new { code = e.Code, message = e.Message } });
            }
        }

        private object Dispatch(string method, JObject parameters)
        {
            if (method == "receipts.create")
            {
                var amount = parameters.Value<long?>("amount") ?? 0;
                if (amount <= 0 || !(parameters["account"] is JObject account)) throw new RpcException(-32602, "amount and account are required");
                var created = new PayMeReceipt
                {
                    Id = Guid.NewGuid().ToString("N").Substring(0, 24), Amount = amount, Account = account,
                    Detail = parameters["detail"], State = Wait, CreateTime = Now()
                };
                _receipts.Add(created);
                return new { receipt = ToJson(created) };
            }
            if (method != "receipts.send" && method != "receipts.check" && method != "receipts.cancel") throw new RpcException(-32601, "Method not found");
            var receipt = _receipts.FirstOrDefault(r => r.Id == parameters.Value<string>("id")) ?? throw new RpcException(-32602, "Receipt not found");
            if (method == "receipts.check") return new { state = receipt.State };
            if (method == "receipts.send")
            {
                var phone = parameters.Value<string>("phone");
                if (string.IsNullOrWhiteSpace(phone) || receipt.State != Wait) throw new RpcException(-32602, "A phone and a waiting receipt are required");
                _sms(phone, $"{Origin}/{receipt.Id}");
                return new { success = true };
            }
            if (receipt.State != Cancelled)
            {
                receipt.State = Cancelled;
                receipt.CancelTime = Now();
            }
            return new { receipt = ToJson(receipt) };
        }

        private static object ToJson(PayMeReceipt r) => new
        {
            _id = r.Id, create_time = r.CreateTime, pay_time = r.PayTime, cancel_time = r.CancelTime,
            state = r.State, amount = r.Amount, account = r.Account, detail = r.Detail
        };

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private sealed class RpcException : Exception
        {
            public RpcException(int code, string message) : base(message) => Code = code;
            public int Code { get; }
        }
    }
}
