// Stand-in for the two outside servers the plug-in talks to: Safaricom's Daraja API (OAuth token,
// STK push, STK push query, C2B payment simulation, at Daraja's public paths) and the ICS gateway's
// search of C2B payments. It keeps wallets, pushes and payments in memory and works on what it gets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPesaServer
{
    public static class Program
    {
        public static void Main(string[] args) => Create(args).Run();

        /// <summary>
        /// Takes --urls and its own --ConsumerKey, --ConsumerSecret, --PassKey, --ShortCode and
        /// --WalletBalance, the balance every phone's wallet starts with.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.Create(args);
            var mPesa = new MPesa(app.Configuration);
            app.MapGet("/oauth/v1/generate", mPesa.Token);
            app.MapPost("/mpesa/stkpush/v1/processrequest", mPesa.StkPush);
            app.MapPost("/mpesa/stkpushquery/v1/query", mPesa.StkPushQuery);
            app.MapPost("/mpesa/c2b/v1/simulate", mPesa.C2BSimulate);
            app.MapPost("/api/transactions/search", mPesa.Search);
            return app;
        }
    }

    internal class MPesa(IConfiguration configuration)
    {
        private class Push
        {
            public string Phone;
            public decimal Amount;
            public string ResultCode;
        }

        private class Payment
        {
            public string TransID;
            public string ShortCode;
            public string MSISDN;
            public decimal Amount;
            public bool Matched;
        }

        private readonly object _lock = new object();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, decimal> _wallets = new Dictionary<string, decimal>();
        private readonly Dictionary<string, Push> _pushes = new Dictionary<string, Push>();
        private readonly List<Payment> _payments = new List<Payment>();

        private string ShortCode => configuration["ShortCode"];

        public IResult Token(HttpRequest request)
        {
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{configuration["ConsumerKey"]}:{configuration["ConsumerSecret"]}"));
            if (request.Headers.Authorization != $"Basic {credentials}")
                return Error(400, "Invalid Authentication passed");

            string token = Guid.NewGuid().ToString("N");
            lock (_lock) _tokens.Add(token);
            return Json(new { access_token = token, expires_in = "3599" });
        }

        public async Task<IResult> StkPush(HttpRequest request)
        {
            var (body, error) = await Read(request, true);
            if (error != null) return error;

            string id = "ws_CO_" + Guid.NewGuid().ToString("N");
            lock (_lock) _pushes[id] = new Push { Phone = (string)body["PhoneNumber"], Amount = (decimal)body["Amount"] };
            return Json(new
            {
                CheckoutRequestID = id,
                ResponseCode = "0",
                ResponseDescription = "Success. Request accepted for processing"
            });
        }

        /// <summary>
        /// The customer's handset answers the push at its first query: it accepts when the wallet
        /// covers the amount, else it declines.
        /// </summary>
        public async Task<IResult> StkPushQuery(HttpRequest request)
        {
            var (body, error) = await Read(request, true);
            if (error != null) return error;

            string id = (string)body["CheckoutRequestID"];
            lock (_lock)
            {
                if (!_pushes.TryGetValue(id, out var push))
                    return Error(400, "Invalid CheckoutRequestID");

                push.ResultCode ??= TakeFromWallet(push.Phone, push.Amount) ? "0" : "1";
                return Json(new
                {
                    ResponseCode = "0",
                    ResponseDescription = "The service request has been accepted successsfully",
                    CheckoutRequestID = id,
                    push.ResultCode,
                    ResultDesc = push.ResultCode == "0" ? "The service request is processed successfully." : "The balance is insufficient for the transaction."
                });
            }
        }

        /// <summary>
        /// A customer pays the short code from a phone; the payment waits for the ICS search. The
        /// transaction id, which the customer gets by SMS, is in the answer.
        /// </summary>
        public async Task<IResult> C2BSimulate(HttpRequest request)
        {
            var (body, error) = await Read(request, false);
            if (error != null) return error;
            if ((string)body["ShortCode"] != ShortCode)
                return Error(400, "Invalid ShortCode");

            var payment = new Payment
            {
                TransID = Guid.NewGuid().ToString("N")[..10].ToUpperInvariant(),
                ShortCode = ShortCode,
                MSISDN = (string)body["Msisdn"],
                Amount = (decimal)body["Amount"]
            };
            lock (_lock)
            {
                if (!TakeFromWallet(payment.MSISDN, payment.Amount))
                    return Error(400, "The balance is insufficient for the transaction.");
                _payments.Add(payment);
            }
            return Json(new
            {
                ResponseCode = "0",
                ResponseDescription = "Accept the service request successfully.",
                payment.TransID
            });
        }

        /// <summary>
        /// ICS gateway: one unmatched payment to the short code of the amount, narrowed by the end of
        /// the phone and the transaction id where given; 404 for none, 409 for several.
        /// </summary>
        public async Task<IResult> Search(HttpRequest request)
        {
            var body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            string shortCode = (string)body["ShortCode"], phone = (string)body["Phone"], transactionId = (string)body["TransactionId"];
            decimal amount = decimal.Parse((string)body["Amount"], CultureInfo.InvariantCulture);

            lock (_lock)
            {
                var found = _payments.Where(p => !p.Matched && p.ShortCode == shortCode && p.Amount == amount
                    && (string.IsNullOrEmpty(phone) || p.MSISDN.EndsWith(phone))
                    && (string.IsNullOrEmpty(transactionId) || p.TransID == transactionId)).ToList();
                if (found.Count == 0)
                    return Json(new { Reason = $"No payment of {amount} to {shortCode} matches" }, 404);
                if (found.Count > 1)
                    return Json(new { Reason = $"{found.Count} payments of {amount} to {shortCode} match" }, 409);

                found[0].Matched = true;
                return Json(new { found[0].MSISDN, found[0].TransID });
            }
        }

        private bool TakeFromWallet(string phone, decimal amount)
        {
            decimal balance = _wallets.TryGetValue(phone, out var left) ? left : configuration.GetValue<decimal>("WalletBalance");
            if (balance < amount) return false;
            _wallets[phone] = balance - amount;
            return true;
        }

        /// <summary>
        /// Checks the bearer token and, for STK calls, the short code and the password made from the
        /// short code, the pass key and the timestamp.
        /// </summary>
        private async Task<(JObject, IResult)> Read(HttpRequest request, bool checkPassword)
        {
            string token = request.Headers.Authorization.ToString().Replace("Bearer ", string.Empty);
            lock (_lock)
                if (!_tokens.Contains(token)) return (null, Error(401, "Invalid Access Token"));

            var body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            string password = Convert.ToBase64String(Encoding.UTF8.GetBytes(ShortCode + configuration["PassKey"] + (string)body["Timestamp"]));
            if (checkPassword && ((string)body["BusinessShortCode"] != ShortCode || (string)body["Password"] != password))
                return (null, Error(400, "Bad Request - Invalid Password"));
            return (body, null);
        }

        private static IResult Error(int status, string message) =>
            Json(new { errorMessage = message }, status);

        private static IResult Json(object value, int status = 200) =>
            Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, status);
    }
}
