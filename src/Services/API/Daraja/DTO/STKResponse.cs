namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja.DTO
{
    /// <summary>
    /// Daraja's answer to an STK push.
    /// </summary>
    internal class STKResponse
    {
        public string CheckoutRequestID { get; set; }
    }
}
