/*
 * Declares builders that return sequences of search scenarios, one pipeline for a C2B payment and
 * one for an express payment.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search
{
    internal interface ISearchFactory
    {
        IEnumerable<ISearchScenario> GetC2BPipeline(decimal amount, IViewManager viewManager);
        IEnumerable<ISearchScenario> GetExpressPipeline(decimal amount, string phone, IViewManager viewManager);
    }
}
