using System;
using Newtonsoft.Json;

namespace Clients.Ixtano.Models
{
    /// <summary>Fiscal data of one product: Ikpu is the 17-digit IKPU (SPIC), Units the unit code.</summary>
    public class MenuItemDto
    {
        /// <summary>
        /// GetProduct copies these five fields by hand, so a new property must be added to that
        /// copy too.
        /// </summary>
        [JsonProperty("id")] public Guid Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("ikpu")] public string Ikpu { get; set; }
        [JsonProperty("units")] public string Units { get; set; }
        [JsonProperty("packageCode")] public string PackageCode { get; set; }
    }
}
