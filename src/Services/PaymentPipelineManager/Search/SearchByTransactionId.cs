/*
 * Search scenario that asks the cashier for a transaction id. Get builds the base request, then
 * opens an on-screen keyboard with an empty default and stores whatever is entered as
 * TransactionId. Because it waits on the cashier, both factory pipelines place it last, so it runs
 * only after the non-interactive lookups fail.
 */
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Resources;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search
{
    internal class SearchByTransactionId : BaseSearch
    {
        private readonly IViewManager _viewManager;

        public SearchByTransactionId(string shortCode, decimal amount, IViewManager viewManager)
            : base(shortCode, amount)
        {
            _viewManager = viewManager;
        }


        public override ICSRequest Get()
        {
            PluginContext.Log.StartMethod();
            
            var request = base.Get();
            request.TransactionId = GetTransactionId();

            PluginContext.Log.FinishMethod();
            return request;
        }

        private string GetTransactionId()
        {
            PluginContext.Log.StartMethod();
            
            // Whatever the keyboard returns, including an empty string, goes into the request
            // unchanged.
            var transactionId = _viewManager.ShowKeyboard(Language.TransactionIdLabel, string.Empty);
            PluginContext.Log.DebugInfo($"Entered transaction id: {transactionId}");

            PluginContext.Log.FinishMethod();
            return transactionId;
        }
    }
}
