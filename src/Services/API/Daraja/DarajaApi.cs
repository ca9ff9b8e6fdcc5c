/*
 * Sends M-Pesa Express requests to Daraja through one HttpClient whose base address the
 * constructor takes from DarajaUrl. SendSTKPush starts a push to the customer's phone, and
 * GetTransactionStatus later asks about that push by the CheckoutRequestID the push returned. Both
 * build a body from the short code, a fresh timestamp and the password derived from them, then go
 * through Post. Post gets a token from GetToken, sends the JSON with a Bearer header, logs the raw
 * answer and deserializes it. Every call blocks on its async HTTP work.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja.DTO;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja
{
    /// <summary>
    /// M-Pesa Express (STK push) through Safaricom's Daraja API; each call takes a new OAuth token.
    /// </summary>
    internal class DarajaApi : IDarajaApi
    {
        private readonly HttpClient _httpClient;
        private readonly SettingsService _settingsService;

        public DarajaApi(HttpClient httpClient, SettingsService settingsService)
        {
            _httpClient = httpClient;
            // This changes the injected client itself, and HttpClient refuses a new BaseAddress
            // once it has sent a request. The relative paths below resolve against it, so a
            // DarajaUrl with a path part needs a trailing slash to keep that part.
            _httpClient.BaseAddress = new Uri(settingsService.DarajaUrl);
            _settingsService = settingsService;
        }

        public STKResponse SendSTKPush(string phone, decimal amount, string description)
        {
            // The timestamp has fourteen digits, from year to second, in the machine's local time.
            // The same string must feed both GetPassword and the Timestamp field, because the
            // password is checked against the timestamp sent with it.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

            // Property names become the JSON keys, so the first entry is sent as
            // BusinessShortCode. The phone is both PartyA and PhoneNumber, and the short code is
            // both PartyB and AccountReference.
            return Post<STKResponse>("mpesa/stkpush/v1/processrequest", new
            {
                _settingsService.BusinessShortCode,
                Password = GetPassword(timestamp),
                Timestamp = timestamp,
                TransactionType = "CustomerPayBillOnline",
                Amount = amount,
                PartyA = phone,
                PartyB = _settingsService.BusinessShortCode,
                PhoneNumber = phone,
                CallBackURL = _settingsService.CallbackUrl,
                AccountReference = _settingsService.BusinessShortCode,
                TransactionDesc = description
            });
        }

        public STKStatusResponse GetTransactionStatus(string checkoutRequestID)
        {
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

            return Post<STKStatusResponse>("mpesa/stkpushquery/v1/query", new
            {
                _settingsService.BusinessShortCode,
                Password = GetPassword(timestamp),
                Timestamp = timestamp,
                CheckoutRequestID = checkoutRequestID
            });
        }

        /// <summary>
        /// Base64 of short code, pass key and timestamp.
        /// </summary>
        private string GetPassword(string timestamp) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(_settingsService.BusinessShortCode + _settingsService.PassKey + timestamp));

        private string GetToken()
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "oauth/v1/generate?grant_type=client_credentials");
            // The credentials are Base64 of "key:secret", sent as Basic auth. That is the
            // client-credentials grant, which answers with the token in access_token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_settingsService.ConsumerKey}:{_settingsService.ConsumerSecret}")));
            using var response = _httpClient.SendAsync(request).GetAwaiter().GetResult();
            // A non-success answer throws HttpRequestException here, before the body is parsed.
            response.EnsureSuccessStatusCode();

            return JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()).Value<string>("access_token");
        }

        private T Post<T>(string path, object body)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            // The token is fetched before each request is sent, so each Post makes two round
            // trips.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetToken());
            using var response = _httpClient.SendAsync(request).GetAwaiter().GetResult();
            string content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // The body is read and logged before the status check, so the text of a failing answer
            // is in the debug log when EnsureSuccessStatusCode throws.
            PluginContext.Log.DebugInfo(path, content);
            response.EnsureSuccessStatusCode();

            // Fields missing from the answer stay null in the DTO; for example, a push that failed
            // leaves CheckoutRequestID null.
            return JsonConvert.DeserializeObject<T>(content);
        }
    }
}
