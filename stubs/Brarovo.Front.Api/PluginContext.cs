// Stand-in for the POS front program's plug-in API (the host's library): the contracts the plug-in
// calls, written from its callers. The real host supplies the implementations; stubs/FrontHost plays it.
using System;
using System.Globalization;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    /// <summary>
    /// A plug-in the host creates on load and disposes on unload.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// The host's services, set by the host before it creates the plug-in.
    /// </summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }

        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }
    }

    /// <summary>
    /// The host's log.
    /// </summary>
    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    /// <summary>
    /// Host operations: registrations, custom data of the plug-in and orders.
    /// </summary>
    public interface IOperationService
    {
        /// <summary>
        /// Registers a payment system; disposing the result unregisters it.
        /// </summary>
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        void RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        HostTerminalSettings GetHostTerminalSettings();
        void AddOrUpdateCustomData(string key, string data);
        /// <summary>
        /// Null when nothing is stored under the key.
        /// </summary>
        string TryGetCustomData(string key);
        void TryRemoveCustomData(string key);
        /// <summary>
        /// Null when there is no such order.
        /// </summary>
        IOrder TryGetOrderById(Guid orderId);
        Credentials GetDefaultCredentials();
        void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, Credentials credentials);
    }

    /// <summary>
    /// Events the host raises.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Culture and UI culture of the terminal; both null when none is announced.
        /// </summary>
        IObservable<Tuple<CultureInfo, CultureInfo>> CurrentCultureChanged { get; }
    }

    /// <summary>
    /// A payment system registered with the host.
    /// </summary>
    public interface IPaymentProcessor : IDisposable
    {
        string PaymentSystemKey { get; }

        string PaymentSystemName { get; }

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    /// <summary>
    /// The receipt printer of the terminal.
    /// </summary>
    public interface IReceiptPrinter
    {
    }
}
