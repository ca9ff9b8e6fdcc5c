/*
 * Starts the M-Pesa server app on a free loopback port and exports its URL, short code,
 * credentials and a zero polling delay as MPesa2__ environment variables. It then hands
 * PluginContext the log, operations and notification services, and only afterwards constructs
 * MPesa2Plugin. CustomerPays uses a separate HTTP client to pay through the same server, as a
 * customer's phone would. Dispose stops only the server and leaves the plug-in to the last test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FrontHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Tests
{
    /// <summary>
    /// Starts the server stand-in on a loopback port of its own, points the plug-in's settings at it,
    /// and loads the plug-in once, as the host stand-in does, for the whole test class.
    /// </summary>
    public class PluginFixture : IDisposable
    {
        /// <summary>
        /// Given to both server and plug-in; gateway messages quote it.
        /// </summary>
        private const string ShortCode = "600000";

        private readonly WebApplication _server;
        private readonly HttpClient _customer = new HttpClient();

        public PluginFixture()
        {
            // Port 0 lets the operating system pick a free port; a wallet balance of 1000 makes
            // larger Express payments fail.
            _server = MPesaServer.Program.Create(["--urls", "http://127.0.0.1:0", "--ShortCode", ShortCode,
                "--ConsumerKey", "key", "--ConsumerSecret", "secret", "--PassKey", "pass", "--WalletBalance", "1000",
                "--Logging:LogLevel:Default", "Warning"]);
            _server.Start();
            // Urls holds the real bound port only after Start.
            _customer.BaseAddress = new Uri(_server.Urls.First());

            // A double underscore is the configuration section separator in environment variables,
            // so MPesa2__DarajaUrl is read as MPesa2:DarajaUrl.
            foreach (var (key, value) in new[] { ("DarajaUrl", _server.Urls.First()), ("IcsUrl", _server.Urls.First()),
                ("BusinessShortCode", ShortCode), ("ConsumerKey", "key"), ("ConsumerSecret", "secret"), ("PassKey", "pass"),
                ("PollingDelaySeconds", "0") })
                Environment.SetEnvironmentVariable($"MPesa2__{key}", value);
            Environment.SetEnvironmentVariable("Logging__LogLevel__Default", "Warning");

            // The Return test searches this writer for its log line.
            PluginContext.Log = new ConsoleLog(Log);
            PluginContext.Operations = Operations;
            PluginContext.Notifications = Notifications;
            Plugin = new MPesa2Plugin();
        }

        public StringWriter Log { get; } = new StringWriter();

        public OperationService Operations { get; } = new OperationService();

        public NotificationService Notifications { get; } = new NotificationService();

        public MPesa2Plugin Plugin { get; }

        /// <summary>
        /// A customer pays the short code from a phone on the server stand-in; returns the
        /// transaction id.
        /// </summary>
        public string CustomerPays(string phone, decimal amount)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "oauth/v1/generate?grant_type=client_credentials");
            // Client-credentials token request: Basic authentication with the Base64 of
            // "key:secret", the pair the server was started with.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("key:secret")));
            // .Result blocks until the body is read, keeping the helper synchronous.
            string token = JObject.Parse(_customer.Send(request).Content.ReadAsStringAsync().Result).Value<string>("access_token");

            // Simulates a customer paying the amount from the phone (Msisdn) to the short code.
            request = new HttpRequestMessage(HttpMethod.Post, "mpesa/c2b/v1/simulate")
            {
                Content = new StringContent(new JObject { ["ShortCode"] = ShortCode, ["Amount"] = amount, ["Msisdn"] = phone }.ToString(),
                    Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return JObject.Parse(_customer.Send(request).Content.ReadAsStringAsync().Result).Value<string>("TransID");
        }

        public void Dispose() => _server.StopAsync().Wait();
    }
}
