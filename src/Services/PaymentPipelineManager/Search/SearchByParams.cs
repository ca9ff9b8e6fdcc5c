/*
 * Search scenario whose values are all known up front. It adds the phone and transaction id given
 * at construction to the base request. Both default to empty strings, so it needs no cashier
 * prompt.
 */
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search
{
    internal class SearchByParams : BaseSearch
    {
        private readonly string _phone;
        private readonly string _transactionId;

        public SearchByParams(string shortCode, decimal amount, string phone = "", string transactionId = "")
            : base(shortCode, amount)
        {
            _phone = phone;
            _transactionId = transactionId;
        }

        public override ICSRequest Get()
        {
            ICSRequest request = base.Get();
            request.Phone = _phone;
            request.TransactionId = _transactionId;

            return request;
        }
    }
}
