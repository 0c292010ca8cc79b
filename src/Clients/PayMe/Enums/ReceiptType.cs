namespace Clients.PayMe.Enums
{
    /// <summary>receipt_type of the fiscal detail.</summary>
    public enum ReceiptType
    {
        /// <summary>
        /// Sent as receipt_type. The numbers are the API's codes.
        /// </summary>
        Sale = 0,
        Prepayment = 1,
        Credit = 2
    }
}
