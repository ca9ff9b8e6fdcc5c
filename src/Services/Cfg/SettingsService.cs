using System.IO;
using Microsoft.Extensions.Configuration;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg
{
    /// <summary>
    /// The plug-in's settings, read once from the section "MPesa2" of the settings file beside the
    /// plug-in's DLL; environment variables such as MPesa2__IcsUrl override a key.
    /// </summary>
    internal class SettingsService
    {
        private const string SettingsFileName = "MPesa2PaymentPlugin.settings.json";

        public SettingsService() =>
            new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(Path.GetDirectoryName(typeof(SettingsService).Assembly.Location), SettingsFileName))
                .AddEnvironmentVariables()
                .Build()
                .GetSection("MPesa2")
                .Bind(this);

        /// <summary>
        /// Registers the C2B payment system with the POS.
        /// </summary>
        public bool EnableC2B { get; set; }

        /// <summary>
        /// Registers the M-Pesa Express payment system with the POS.
        /// </summary>
        public bool EnableExpress { get; set; }

        /// <summary>
        /// The business short code customers pay to.
        /// </summary>
        public string BusinessShortCode { get; set; }

        /// <summary>
        /// How many times a search or a push status is asked for.
        /// </summary>
        public int PollingAttempts { get; set; }

        /// <summary>
        /// The wait between two attempts.
        /// </summary>
        public int PollingDelaySeconds { get; set; }

        /// <summary>
        /// Base URL of Safaricom's Daraja API.
        /// </summary>
        public string DarajaUrl { get; set; }

        /// <summary>
        /// Daraja app's consumer key and secret, for the OAuth token.
        /// </summary>
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }

        /// <summary>
        /// Daraja pass key of the short code, for the STK push password.
        /// </summary>
        public string PassKey { get; set; }

        /// <summary>
        /// Where Daraja posts the STK push result; the plug-in polls the status instead.
        /// </summary>
        public string CallbackUrl { get; set; }

        /// <summary>
        /// Base URL of the ICS gateway that searches C2B payments.
        /// </summary>
        public string IcsUrl { get; set; }
    }
}
