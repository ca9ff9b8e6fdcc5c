/*
 * Declares two Daraja calls: sending an STK push, and checking that push's status by its checkout
 * request ID.
 */
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja.DTO;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja
{
    internal interface IDarajaApi
    {
        STKStatusResponse GetTransactionStatus(string checkoutRequestID);
        STKResponse SendSTKPush(string phone, decimal amount, string description);
    }
}
