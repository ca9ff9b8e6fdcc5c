/*
 * Declares one pipeline step, which produces an ICSRequest through Get.
 */
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search
{
    internal interface ISearchScenario
    {
        ICSRequest Get();
    }
}
