/*
 * Search scenario that takes part of the phone number from the cashier. Get builds the base
 * request and then sets Phone to the last three digits read through the view manager. The request
 * therefore carries only those three digits, not a full number.
 */
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search
{
    internal class SearchByPhone : BaseSearch
    {
        private readonly IViewManager _viewManager;

        public SearchByPhone(string shortCode, decimal amount, IViewManager viewManager)
            : base(shortCode, amount)
        {
            _viewManager = viewManager;
        }

        public override ICSRequest Get()
        {
            PluginContext.Log.StartMethod();
            
            var request = base.Get();
            request.Phone = GetPhoneNumber();
            
            PluginContext.Log.FinishMethod();
            return request;
        }

        /// <summary>
        /// Internal rather than private, so other code in the assembly can read the digits the same
        /// way.
        /// </summary>
        internal string GetPhoneNumber()
        {
            var phoneNumber = _viewManager.GetLastDigits(3);
            // Only the three entered digits appear in the log, behind a fixed mask prefix.
            PluginContext.Log.DebugInfo($"phoneNumber: ***{phoneNumber}");
            return phoneNumber;
        }
    }
}
