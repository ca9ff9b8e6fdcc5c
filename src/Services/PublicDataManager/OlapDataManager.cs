/*
 * Holds payment details for each order between the payment lookup and the cheque. AddOlapData
 * stores an OlapData as JSON custom data under a key built from the order id, and RemoveOlapData
 * drops that entry. The constructor registers the instance as a cheque task processor. Only
 * AfterDoChequeAction has a body: it attaches any stored JSON to the order as external data under
 * a fixed key and then removes it. Every other hook is empty, and the two Before hooks return
 * null.
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Extensions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PublicDataManager
{
    internal class OlapDataManager : IOlapDataManager, IChequeTaskProcessor
    {
        /// <summary>
        /// Name under which the stored JSON appears in the order's external data.
        /// </summary>
        private const string OlapExternalDataKey = "ExtData";

        public bool IsPrimary => true;

        /// <summary>
        /// One key per order: an order id g gives "MPesaCustomData_" followed by g's default string
        /// form, so entries for different orders cannot collide.
        /// </summary>
        private static string Key(Guid orderId) => $"MPesaCustomData_{orderId}";

        public OlapDataManager()
        {
            // Registering here means every constructed instance receives cheque callbacks.
            PluginContext.Operations.RegisterChequeTaskProcessor(this);
        }

        public void AddOlapData(Guid orderId, OlapData publicData)
        {
            // AddOrUpdate means a later successful lookup for the same order replaces the earlier
            // payload.
            PluginContext.Operations.AddOrUpdateCustomData(Key(orderId), JsonConvert.SerializeObject(publicData));
        }

        public void RemoveOlapData(Guid orderId)
        {
            // Called after the data is attached and also when a pipeline fails, when nothing may
            // be stored under the key.
            PluginContext.Operations.TryRemoveCustomData(Key(orderId));
        }

        #region IChequeTaskProcessor
        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
            string customData = PluginContext.Operations.TryGetCustomData(Key(chequeTask.OrderId));
            // An order with no stored payment data needs nothing attached.
            if (customData == null) return;

            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            // If the order cannot be found, the stored data is kept rather than removed.
            if (order == null) return;

            // The default credentials are used, not those of the cashier who ran the cheque.
            var credentials = PluginContext.Operations.GetDefaultCredentials();
            operationService.AddOrderExternalData(OlapExternalDataKey, new ExternalDataItem(customData, true), order, credentials);
            // Removed only after attaching, so a later cheque for the same order does not attach
            // it again.
            RemoveOlapData(chequeTask.OrderId);
        }

        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager){}
        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager) { }
        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) { }
        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) { }
        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager) { }
        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager) { }
        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager) { return null; }
        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager) { return null; }
        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) { }
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager) { }
        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager) { }
        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) { }
        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager) { }
        #endregion
    }
}
