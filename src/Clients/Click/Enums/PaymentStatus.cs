namespace Clients.Click.Enums
{
    /// <summary>Click payment_status. Click reports every failed or cancelled payment with a negative code
    /// (the reason is in error_note); the client maps all of them to Error.</summary>
    public enum PaymentStatus
    {
        /// <summary>
        /// A negative payment_status and a missing one both end up here.
        /// </summary>
        Error = -1,
        Created = 0,
        Processing = 1,
        Confirmed = 2
    }
}
