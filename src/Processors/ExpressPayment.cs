/*
 * Takes an M-PESA Express payment. It asks the cashier for the customer's phone number and sends
 * an STK push for the sum, with a description built from the order number. It then hands the
 * push's checkout request id, the phone and the order id to _mPesaManager.ExpressPayment. The
 * string that call returns is stored as report info under PaymentSystemKey. Data collection and
 * the payment add and delete hooks do nothing.
 */
using System;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja.DTO;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Resources;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Processors
{
    /// <summary>
    /// Представляет метод оплаты через M-PESA Express.
    /// </summary>
    internal class ExpressPayment : BaseProcessor
    {
        /// <summary>
        /// Used only in Pay. It is assigned after the base constructor has already decided whether
        /// to register.
        /// </summary>
        private readonly IDarajaApi _darajaApi;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressPayment" /> class.
        /// </summary>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="mPesaManager">The M PESA manager.</param>
        /// <param name="darajaApi">The daraja API.</param>
        public ExpressPayment(SettingsService settingsService, IMPesaManager mPesaManager, IDarajaApi darajaApi)
            : base(settingsService, mPesaManager) => _darajaApi = darajaApi;

        /// <inheritdoc />
        public override string PaymentSystemKey => "MPesaExpressPayment";

        /// <inheritdoc />
        public override string PaymentSystemName => "M-Pesa Express payment";

        /// <inheritdoc />
        protected override bool IsPaymentSystemEnabled => _settingsService.EnableExpress;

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

            // This call is outside the try, so if the cashier cancels the dialog, its
            // PaymentActionFailedException reaches the caller directly and is not logged here. The
            // returned number has any plus sign removed.
            var phone = viewManager.GetPhone();

            // Any failure from the push or from the manager is logged and rethrown as
            // PaymentActionFailedException, so the caller sees one exception type whatever went
            // wrong.
            try
            {
                STKResponse result = _darajaApi.SendSTKPush(phone, sum, string.Format(Language.STKDescription, order.Number));
                // The checkout request id ties the pushed request to this order for the manager's
                // later handling.
                string reportInfo = _mPesaManager.ExpressPayment(result.CheckoutRequestID, phone, order.Id);
                context.SetInfoForReports(reportInfo, PaymentSystemKey);
            }
            catch (Exception e)
            {
                PluginContext.Log.DebugError("Express payment failed", e);
                // Only the original message is carried over, so the original exception type and
                // stack trace survive only in the log entry above.
                throw new PaymentActionFailedException(e.Message);
            }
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
