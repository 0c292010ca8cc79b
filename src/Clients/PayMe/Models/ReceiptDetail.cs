using System.Collections.Generic;
using Clients.PayMe.Enums;
using Newtonsoft.Json;

namespace Clients.PayMe.Models
{
    /// <summary>The detail object of receipts.create (fiscal data of the receipt).</summary>
    public class ReceiptDetail
    {
        [JsonProperty("receipt_type")] public ReceiptType ReceiptType { get; set; }
        [JsonProperty("items")] public List<ReceiptItem> Items { get; set; }
    }

    /// <summary>One item of the detail; prices in tiyin, Code is the IKPU.</summary>
    public class ReceiptItem
    {
        /// <summary>
        /// As int in tiyin, a value tops out at 2,147,483,647 tiyin, about 21.47 million sum.
        /// </summary>
        [JsonProperty("discount")] public int Discount { get; set; }
        [JsonProperty("code")] public string Code { get; set; }
        /// <summary>
        /// Item quantity.
        /// </summary>
        [JsonProperty("count")] public int Count { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("package_code")] public string PackageCode { get; set; }
        [JsonProperty("price")] public int Price { get; set; }
        [JsonProperty("vat_percent")] public int VatPercent { get; set; }
    }
}
