/*
 * Settable Ixtano settings: a separate address and token for the menu and organisation lists, plus
 * the terminal id to match.
 */
using Clients.Ixtano.Interfaces;

namespace Clients.Ixtano.Models
{
    public class IxtanoConfig : IIxtanoConfig
    {
        public string MenuToken { get; set; }
        public string MenuUrl { get; set; }
        public string OrganizationToken { get; set; }
        public string OrganizationUrl { get; set; }
        public string TerminalId { get; set; }
    }
}
