using Clients.Common;
using Clients.PayMe.Interfaces;

namespace Clients.PayMe.Extensions
{
    public static class PayMeConfigExtensions
    {
        /// <summary>The checkout page of a receipt: origin of the configured server + "/" + receipt id
        /// (with the real server: https://checkout.paycom.uz/{receipt id}).</summary>
        public static string GetPayLink(this IPayMeConfig config, string receiptId)
        {
            // Throws for a Server that Uri cannot parse as an absolute address. The "/api" path is
            // dropped.
            return Http.Origin(config.Server) + "/" + receiptId;
        }
    }
}
