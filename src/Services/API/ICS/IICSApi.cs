/*
 * Declares a single ICS call that turns one ICSRequest into one ICSResponse.
 */
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS
{
    internal interface IICSApi
    {
        ICSResponse PaymentTransaction(ICSRequest request);
    }
}
