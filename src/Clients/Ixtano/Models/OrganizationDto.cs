/*
 * One Ixtano organisation entry, keyed by terminal id, with its name and inn as sent in the JSON.
 */
using Newtonsoft.Json;

namespace Clients.Ixtano.Models
{
    public class OrganizationDto
    {
        [JsonProperty("terminalId")] public string TerminalId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("inn")] public string Inn { get; set; }
    }
}
