/*
 * PayMe settings: the API address, plus the cash register id and password that are joined into
 * X-Auth.
 */
namespace Clients.PayMe.Interfaces
{
    public interface IPayMeConfig
    {
        /// <summary>Subscribe API address, e.g. https://checkout.paycom.uz/api</summary>
        string Server { get; set; }
        string CashRegisterId { get; set; }
        string CashRegisterPassword { get; set; }
    }
}
