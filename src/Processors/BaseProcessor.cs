/*
 * Shared base for the M-PESA payment processors. The constructor registers the processor with the
 * operation service when the subclass reports it as enabled, and keeps that registration in
 * _subscriptions so Dispose removes it. Silent payment, silent return, return without an order and
 * preliminary editing throw NotSupportedException. Emergency cancels do nothing, and
 * CanPaySilently always returns false. Subclasses supply the key, name, enable flag, and the
 * collect, pay, delete and add handlers.
 */
using System;
using System.Reactive.Disposables;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Resources;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Processors
{
	/// <summary>
	/// Базовый обработчик событий.
	/// </summary>
	internal abstract class BaseProcessor : IPaymentProcessor
	{
		protected readonly SettingsService _settingsService;
		/// <summary>
		/// Created at field initialization so it exists before the constructor body adds the
		/// registration to it.
		/// </summary>
		protected CompositeDisposable _subscriptions = new CompositeDisposable();
		protected readonly IMPesaManager _mPesaManager;

		/// <summary>
		/// Ключ типа платежного расчета.
		/// </summary>
		public abstract string PaymentSystemKey { get; }

		/// <summary>
		/// Название типа платежного расчета.
		/// </summary>
		public abstract string PaymentSystemName { get; }

		/// <summary>
		/// Read inside the base constructor, before any field of the derived class is assigned, so
		/// an override may rely only on state set by this base constructor.
		/// </summary>
		protected abstract bool IsPaymentSystemEnabled { get; }

		/// <summary>
		/// Базовый конструктор.
		/// </summary>
		/// <param name="settingsService">Сервис настроек</param>
		/// <param name="mPesaManager">Менеджер платежей.</param>
		protected BaseProcessor(SettingsService settingsService, IMPesaManager mPesaManager)
		{
			// Must be assigned before IsPaymentSystemEnabled is read, because an override such as
			// ExpressPayment's reads _settingsService.
			_settingsService = settingsService;

			// The enable flag is checked once, at construction. If the setting changes later, the
			// processor is not registered or unregistered.
			if (IsPaymentSystemEnabled)
			{
				_subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(this));
			}

			_mPesaManager = mPesaManager;
		}

		public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => false;

		/// <summary>
		/// Disposing the composite removes the payment system registration added in the
		/// constructor, if there was one.
		/// </summary>
		public void Dispose() => _subscriptions.Dispose();

		public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
			IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
		}

		public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
			IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
		{
		}

		public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
			IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) =>
			throw new NotSupportedException();

		public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) =>
			throw new NotSupportedException();

		public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
			IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			// No money is moved here, and nothing is thrown, so the return completes in the front
			// end while the refund itself is done manually.
			PluginContext.Log.DebugInfo($"Return payment for order #{orderId}");

			// Не возвращаем деньги при возврате оплаты.
			// Кассир или менеджер производит возврат вручную (наличными или на счет M-PESA).
			PluginContext.Log.DebugInfo("Cashier or manager performs refund manually (cash or via M-PESA account)");
		}

		public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) =>
			throw new NotSupportedException();

		public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager) =>
			throw new NotSupportedException();

		public abstract void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
			IViewManager viewManager, IPaymentDataContext context);

		public abstract void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
			IPointOfSale pointOfSale, IUser cashier, IOperationService operationService,
			IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

		public abstract void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
			IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

		public abstract void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
			IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
	}
}
