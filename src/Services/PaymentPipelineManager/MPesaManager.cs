/*
 * Confirms M-Pesa payments by blocking polls on the calling thread. C2B and express payments get
 * an ordered list of search scenarios from the factory. GetTransaction tries them in turn, and
 * SendRequest polls the ICS API for each request up to the configured attempt count with a fixed
 * delay. A not-found after all retries aborts the whole list, while other errors move on to the
 * next scenario. The checkout-request overload instead polls Daraja's STK status, and every path
 * that succeeds stores the phone and transaction id through the OLAP data manager for the order's
 * cheque.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Resources;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja.DTO;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PublicDataManager;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager
{
    internal class MPesaManager : IMPesaManager
    {
        private readonly ISearchFactory _searchFactory;
        private readonly int _maxAttempts;
        private readonly TimeSpan _attemptDelay;
        private readonly IICSApi _iCSApi;
        private readonly IOlapDataManager _olapDataManager;
        private readonly IDarajaApi _darajaApi;

        /// <summary>
        /// Polling settings are read once here, so later changes to them do not reach this
        /// instance.
        /// </summary>
        public MPesaManager(IICSApi iCSApi, ISearchFactory searchFactory, SettingsService settingsService, IOlapDataManager olapDataManager, IDarajaApi darajaApi)
        {
            _searchFactory = searchFactory;
            _iCSApi = iCSApi;
            _maxAttempts = settingsService.PollingAttempts;
            _attemptDelay = TimeSpan.FromSeconds(settingsService.PollingDelaySeconds);
            _olapDataManager = olapDataManager;
            _darajaApi = darajaApi;
        }

        /// <summary>
        /// Tries amount only, then amount with phone digits, then a typed transaction id, as the
        /// factory orders them.
        /// </summary>
        public ICSResponse C2BPayment(decimal amount, IViewManager viewManager, Guid orderId)
        {
            return GetTransaction(_searchFactory.GetC2BPipeline(amount, viewManager), orderId);
        }

        /// <summary>
        /// The known phone goes into the first request; a typed transaction id is the fallback.
        /// </summary>
        public ICSResponse ExpressPayment(decimal amount, string phone, IViewManager viewManager, Guid orderId)
        {
            return GetTransaction(_searchFactory.GetExpressPipeline(amount, phone, viewManager), orderId);
        }

        /// <summary>
        /// Example: with 5 attempts and a 3 second delay, this makes at most 5 status calls and
        /// sleeps 15 seconds before throwing. Exceptions from GetTransactionStatus are not caught
        /// and end the loop at once.
        /// </summary>
        public string ExpressPayment(string checkoutRequestId, string phone, Guid orderId)
        {
            PluginContext.Log.StartMethod();

            STKStatusResponse stkStatusResponse = null;
            // attempt polling for successful payment
            for (int i = 0; i < _maxAttempts; i++)
            {
                stkStatusResponse = _darajaApi.GetTransactionStatus(checkoutRequestId);

                // Success needs both codes to equal "0"; a pair such as ResponseCode "0" with
                // ResultCode "1" keeps polling.
                if (stkStatusResponse.ResponseCode == "0" && stkStatusResponse.ResultCode == "0")
                {
                    // Stored under the order id so OlapDataManager can attach it to the order when
                    // its cheque is processed.
                    _olapDataManager.AddOlapData(orderId, new OlapData(){Phone = phone, CheckoutRequestID = checkoutRequestId});
                    PluginContext.Log.FinishMethod();
                    return checkoutRequestId;
                }

                // The delay also runs after the final failed attempt, just before the throw.
                Thread.Sleep(_attemptDelay);
            }

            // The null-conditionals cover an attempt count of zero, when no status was ever
            // fetched.
            throw new PaymentActionFailedException($"Response: {stkStatusResponse?.ResponseDescription}.\nResult: {stkStatusResponse?.ResultDesc}");
        }

        private ICSResponse GetTransaction(IEnumerable<ISearchScenario> searchTransactionPipeline, Guid orderId)
        {
            PluginContext.Log.StartMethod();

            foreach (var scenario in searchTransactionPipeline)
            {
                try
                {
                    // Get can prompt the cashier, as SearchByTransactionId does, so scenarios are
                    // built lazily one at a time.
                    ICSRequest request = scenario.Get();
                    ICSResponse response = SendRequest(request);
                    // The response's MSISDN and TransID are stored as the phone and the checkout
                    // request id.
                    _olapDataManager.AddOlapData(orderId, new OlapData(){Phone = response.MSISDN, CheckoutRequestID = response.TransID});
                    return response;
                }
                catch (TransactionNotFoundException ex)
                {
                    // SendRequest rethrows not-found only after its last attempt, so this ends the
                    // pipeline and the remaining scenarios are not tried.
                    throw new PaymentActionFailedException(ex.Error.Reason);
                }
                catch (Exception ex)
                {
                    // Any other failure, including a MultipleTransactionsException rethrown by
                    // SendRequest, is logged and the next scenario is tried.
                    PluginContext.Log.DebugError("Payment failed", ex);
                }
            }
            // Clears whatever is stored under this order's key, so its cheque gets no data from an
            // earlier successful lookup.
            _olapDataManager.RemoveOlapData(orderId);
            throw new PaymentActionFailedException(Language.ErrContactManager);
        }

        /// <summary>
        /// Sends a transaction request with polling for a successful response
        /// </summary>
        private ICSResponse SendRequest(ICSRequest request)
        {
            // Only a not-found result is retried. Example: with 3 attempts, attempts 1 and 2 each
            // sleep, and attempt 3 rethrows, so there are two delays in total.
            PluginContext.Log.StartMethod();
            
            // attempt polling for successful payment
            for (int i = 0; i < _maxAttempts; i++)
            {
                // Logged one-based, so the first try reads "Attempt #1".
                PluginContext.Log.Info($"Attempt #{i + 1}");
                try
                {
                    return _iCSApi.PaymentTransaction(request);
                }
                catch (TransactionNotFoundException ex)
                {
                    PluginContext.Log.DebugInfo(ex.Message, ex.Error);

                    if (i >= _maxAttempts - 1) throw;
                    Thread.Sleep(_attemptDelay);
                }
                catch (MultipleTransactionsException ex)
                {
                    PluginContext.Log.DebugError(ex.Message, ex);
                    throw;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.DebugError(ex.Message, ex);
                    throw;
                }
            }

            // Reached only when the attempt count is zero or less, because every loop pass either
            // returns or throws.
            return null;
        }
    }
}
