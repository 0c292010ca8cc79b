namespace Clients.PayMe.Enums
{
    /// <summary>Receipt states of the Subscribe API.</summary>
    public enum ReceiptState
    {
        Wait = 0,              // created, waiting for payment
        Checking = 1,          // first checks, transaction created at the merchant
        Debiting = 2,          // money being taken from the card
        Closing = 3,           // transaction being closed at the merchant
        /// <summary>
        /// The numbers are PayMe's codes, so none may be renumbered. The gaps after 6 are
        /// deliberate.
        /// </summary>
        Paid = 4,
        Held = 5,
        HoldRequested = 6,
        Paused = 20,           // paused for manual handling
        CancelQueued = 21,
        CloseQueued = 30,
        Cancel = 50
    }
}
