/*
 * Offers M-Pesa C2B to the POS as a payment system under the key "MPesaC2BPayment", shown as
 * enabled when the EnableC2B setting is on. Pay passes the sum, the view manager and the order id
 * to the M-Pesa manager, which returns the matched payment as an ICSResponse, and then records
 * that payment's TransID for the reports. Collecting data, deleting a payment and adding a payment
 * do nothing here.
 */
using System;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Processors
{
    /// <summary>
    /// Представляет метод оплаты через M-PESA C2B.
    /// </summary>
    internal class C2BPayment : BaseProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="C2BPayment" /> class.
        /// </summary>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="mPesaManager">The M PESA manager.</param>
        public C2BPayment(SettingsService settingsService, IMPesaManager mPesaManager)
            : base(settingsService, mPesaManager)
        {
        }

        /// <inheritdoc />
        public override string PaymentSystemKey => "MPesaC2BPayment";

        /// <inheritdoc />
        public override string PaymentSystemName => "M-Pesa C2B payment";

        /// <inheritdoc />
        protected override bool IsPaymentSystemEnabled => _settingsService.EnableC2B;

        /// <inheritdoc />
        public override void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <inheritdoc />
        public override void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            PluginContext.Log.StartMethod();

            // Failures already come from the manager as PaymentActionFailedException.
            ICSResponse transaction = _mPesaManager.C2BPayment(sum, viewManager, order.Id);
            // The reports keep the M-Pesa transaction id, stored under this system's key; the
            // customer's MSISDN from the same answer is not stored. This line runs only when the
            // manager returned without throwing.
            context.SetInfoForReports(transaction.TransID, PaymentSystemKey);
        }

        /// <inheritdoc />
        public override void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem,
            IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        /// <inheritdoc />
        public override void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }
    }
}
