namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja.DTO
{
    /// <summary>
    /// Daraja's answer to an STK push query; ResultCode "0" means the customer paid.
    /// </summary>
    internal class STKStatusResponse
    {
        public string ResponseCode { get; set; }

        public string ResponseDescription { get; set; }

        public string ResultCode { get; set; }

        public string ResultDesc { get; set; }
    }
}
