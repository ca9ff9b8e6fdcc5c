namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO
{
    /// <summary>
    /// A C2B payment search; empty Phone and TransactionId don't narrow it.
    /// </summary>
    internal class ICSRequest
    {
        public string ShortCode { get; set; }

        public string Amount { get; set; }

        /// <summary>
        /// The customer's phone or its last digits.
        /// </summary>
        public string Phone { get; set; }

        public string TransactionId { get; set; }
    }
}
