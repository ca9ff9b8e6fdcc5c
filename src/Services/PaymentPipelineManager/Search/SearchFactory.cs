/*
 * Builds the ordered search scenarios that MPesaManager tries one by one. Each scenario shares the
 * configured business short code and the same amount. Order matters, because the manager stops at
 * the first response and a not-found after retries ends the list.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search
{
    internal class SearchFactory : ISearchFactory
    {
        private readonly SettingsService _settingsService;

        public SearchFactory(SettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public IEnumerable<ISearchScenario> GetC2BPipeline(decimal amount, IViewManager viewManager)
        {
            // Read on every call, so each pipeline uses the short code current when the payment
            // starts.
            string shortCode = _settingsService.BusinessShortCode;

            // C2B order: amount alone, then amount with three phone digits, then a typed
            // transaction id.
            return [
                new BaseSearch(shortCode, amount),
                new SearchByPhone(shortCode, amount, viewManager),
                new SearchByTransactionId(shortCode, amount, viewManager)
                ];
        }

        public IEnumerable<ISearchScenario> GetExpressPipeline(decimal amount, string phone, IViewManager viewManager)
        {
            string shortCode = _settingsService.BusinessShortCode;

            // The transaction id argument is left at its empty default, so the first request
            // searches by amount and phone.
            return [
                new SearchByParams(shortCode, amount, phone),
                new SearchByTransactionId(shortCode, amount, viewManager)
                ];
        }
    }
}
