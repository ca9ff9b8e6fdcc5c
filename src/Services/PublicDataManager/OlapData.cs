/*
 * Payload stored as JSON for each order until that order's cheque is processed.
 */
namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PublicDataManager
{
    internal class OlapData
    {
        public string Phone { get; set; }

        public string CheckoutRequestID { get; set; }
    }
}
