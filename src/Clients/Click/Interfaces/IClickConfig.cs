/*
 * Settings MerchantClient reads: the server address, the ids it sends, and the secret that signs
 * the Auth header.
 */
namespace Clients.Click.Interfaces
{
    public interface IClickConfig
    {
        /// <summary>Merchant API base address, e.g. https://api.click.uz/v2/merchant</summary>
        string Server { get; set; }
        int ServiceId { get; set; }
        int MerchantId { get; set; }
        string SecretKey { get; set; }
        int MerchantUserId { get; set; }
    }
}
