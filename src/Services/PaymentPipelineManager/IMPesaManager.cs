/*
 * Declares M-Pesa C2B and express payment operations, each tied to an order ID.
 */
using System;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager
{
    internal interface IMPesaManager
    {
        ICSResponse C2BPayment(decimal amount, IViewManager viewManager, Guid orderId);
        ICSResponse ExpressPayment(decimal amount, string phone, IViewManager viewManager, Guid orderId);
        /// <summary>
        /// This overload takes an existing checkout request ID instead of an amount, and returns a
        /// string rather than an ICSResponse.
        /// </summary>
        string ExpressPayment(string checkoutRequestId, string phone, Guid orderId);
    }
}
