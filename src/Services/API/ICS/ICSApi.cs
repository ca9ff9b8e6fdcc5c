/*
 * Searches for one C2B payment by posting the ICSRequest as JSON to the search path under IcsUrl.
 * The call blocks until the gateway answers. A 404 or 409 turns into the plug-in's own exceptions,
 * each carrying the gateway's ICSError reason. Any other failing status throws
 * HttpRequestException, and a success is read as the ICSResponse with MSISDN and TransID.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS.DTO;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS
{
    /// <summary>
    /// Searches C2B payments through the ICS gateway.
    /// </summary>
    internal class ICSApi : IICSApi
    {
        private const string SearchPath = "api/transactions/search";

        private readonly HttpClient _httpClient;

        public ICSApi(HttpClient httpClient, SettingsService settingsService)
        {
            _httpClient = httpClient;
            // This sets the base address on the injected client, which must not have sent a
            // request yet; SearchPath is resolved relative to it.
            _httpClient.BaseAddress = new Uri(settingsService.IcsUrl);
        }

        /// <summary>
        /// The gateway answers 404 when no payment matches and 409 when several do.
        /// </summary>
        public ICSResponse PaymentTransaction(ICSRequest request)
        {
            PluginContext.Log.DebugInfo("ICS request", request);

            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            using var response = _httpClient.PostAsync(SearchPath, content).GetAwaiter().GetResult();
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            // These cases are checked before EnsureSuccessStatusCode so that no match and several
            // matches reach the caller as TransactionNotFoundException and
            // MultipleTransactionsException with the reason, not as a bare HttpRequestException.
            switch (response.StatusCode)
            {
                case HttpStatusCode.NotFound:
                    throw new TransactionNotFoundException(JsonConvert.DeserializeObject<ICSError>(body));
                case HttpStatusCode.Conflict:
                    throw new MultipleTransactionsException(JsonConvert.DeserializeObject<ICSError>(body));
            }

            // Any other failing status, such as a 500, throws here, and its body is not parsed.
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<ICSResponse>(body);
        }
    }
}
