/*
 * Plain settable implementation of IClickConfig holding the Click server address, ids and secret
 * key.
 */
using Clients.Click.Interfaces;

namespace Clients.Click.Models
{
    public class ClickConfig : IClickConfig
    {
        public string Server { get; set; }
        public int ServiceId { get; set; }
        public int MerchantId { get; set; }
        public string SecretKey { get; set; }
        public int MerchantUserId { get; set; }
    }
}
