/*
 * Settable PayMe settings that the configurator loads, edits and saves.
 */
using Clients.PayMe.Interfaces;

namespace Clients.PayMe.Models
{
    public class PayMeConfig : IPayMeConfig
    {
        public string Server { get; set; }
        public string CashRegisterId { get; set; }
        public string CashRegisterPassword { get; set; }
    }
}
