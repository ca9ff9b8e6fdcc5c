namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO
{
    /// <summary>
    /// The one C2B payment the search found.
    /// </summary>
    internal class ICSResponse
    {
        public string MSISDN { get; set; }

        public string TransID { get; set; }
    }
}
