namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO
{
    /// <summary>
    /// Why the gateway found no payment, or several.
    /// </summary>
    internal class ICSError
    {
        public string Reason { get; set; }
    }
}
