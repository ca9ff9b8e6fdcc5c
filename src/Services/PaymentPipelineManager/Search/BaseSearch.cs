/*
 * Builds the common part of every ICS search request: the configured short code and the amount
 * formatted by ToMoneyString. Subclasses override Get, call this version first, then add a phone
 * or transaction id.
 */
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search
{
    internal class BaseSearch : ISearchScenario
    {
        private readonly string _shortCode;
        private readonly decimal _amount;

        public BaseSearch(string shortCode, decimal amount)
        {
            _shortCode = shortCode;
            _amount = amount;
        }

        /// <summary>
        /// A new request is created on each call, so an override can change it without affecting
        /// other scenarios.
        /// </summary>
        public virtual ICSRequest Get()
        {
            PluginContext.Log.StartMethod();
            
            ICSRequest request = new ICSRequest();
            request.ShortCode = _shortCode;
            request.Amount = _amount.ToMoneyString();

            PluginContext.Log.FinishMethod();
            return request;
        }
    }
}
