using Clients.PayMe.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clients.PayMe.Models
{
    /// <summary>What a ReceiptClient call answers (null when the HTTP call failed): the JSON-RPC envelope.</summary>
    public class PayMeResponse<T>
    {
        /// <summary>
        /// Null when PayMe's body was JSON null.
        /// </summary>
        public RpcResponse<T> Data { get; set; }
    }

    /// <summary>JSON-RPC envelope: Result on success, Error otherwise.</summary>
    public class RpcResponse<T>
    {
        /// <summary>
        /// Echoes the id sent in the request.
        /// </summary>
        [JsonProperty("id")] public long Id { get; set; }
        [JsonProperty("result")] public T Result { get; set; }
        [JsonProperty("error")] public RpcError Error { get; set; }
    }

    public class RpcError
    {
        [JsonProperty("code")] public int Code { get; set; }
        /// <summary>
        /// Filled only through RawMessage.
        /// </summary>
        [JsonIgnore] public string Message { get; set; }

        // PayMe sends the message either as text or localised ({"ru": .., "uz": .., "en": ..}).
        [JsonProperty("message")]
        private JToken RawMessage
        {
            // For a localised object, "ru" wins, then "en", otherwise null; "uz" is never used.
            // Any other token is taken as its text.
            set => Message = value is JObject localised ? (string)(localised["ru"] ?? localised["en"]) : value?.ToString();
        }
    }

    /// <summary>Result of receipts.create and receipts.cancel.</summary>
    public class ReceiptResult
    {
        [JsonProperty("receipt")] public Receipt Receipt { get; set; }
    }

    public class Receipt
    {
        [JsonProperty("_id")] public string Id { get; set; }
        [JsonProperty("state")] public ReceiptState State { get; set; }
        /// <summary>
        /// In tiyin, like the amount CreateReceipt sends.
        /// </summary>
        [JsonProperty("amount")] public long Amount { get; set; }
    }

    /// <summary>Result of receipts.send.</summary>
    public class SendResult
    {
        [JsonProperty("success")] public bool Success { get; set; }
    }

    /// <summary>Result of receipts.check.</summary>
    public class CheckResult
    {
        [JsonProperty("state")] public ReceiptState State { get; set; }
    }
}
