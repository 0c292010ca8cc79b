/*
 * Models the body of Click's fiscal submit. FiscalRequest carries the payment id as text, which
 * PaymentFiscalization parses to a number before sending. FiscalItem and CommissionInfo serialise
 * under the exact names given in their JsonProperty attributes. Money and quantity fields are
 * unsigned, so they cannot hold negative values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Clients.Click.Models
{
    /// <summary>What payment/ofd_data/submit_items needs; Cash (tiyin) goes out as received_ecash.</summary>
    public class FiscalRequest
    {
        public int Cash { get; set; }
        /// <summary>
        /// Must parse as a long, or PaymentFiscalization returns false without sending anything.
        /// </summary>
        public string PaymentId { get; set; }
        public List<FiscalItem> Items { get; set; }
    }

    /// <summary>One item of submit_items, with Click's field names. Money in tiyin.</summary>
    public class FiscalItem
    {
        [JsonProperty("Discount")] public ulong Discount { get; set; }
        [JsonProperty("Name")] public string Name { get; set; }
        [JsonProperty("SPIC")] public string Spic { get; set; }
        [JsonProperty("Units")] public ulong Units { get; set; }
        [JsonProperty("PackageCode")] public string PackageCode { get; set; }
        [JsonProperty("Price")] public ulong Price { get; set; }
        [JsonProperty("Amount")] public ulong Amount { get; set; }
        [JsonProperty("VATPercent")] public int VatPercent { get; set; }
        [JsonProperty("VAT")] public ulong Vat { get; set; }
        [JsonProperty("CommissionInfo")] public CommissionInfo CommissionInfo { get; set; }
    }

    public class CommissionInfo
    {
        [JsonProperty("TIN")] public string Tin { get; set; }
    }
}
