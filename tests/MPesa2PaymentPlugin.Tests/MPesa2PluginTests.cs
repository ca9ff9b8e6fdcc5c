/*
 * Drives the loaded plug-in through the host's operations from the shared fixture, seeding
 * customer payments on the server with CustomerPays and feeding cashier answers as text lines.
 * Each test then checks the PaymentDataContext, the message of a thrown
 * PaymentActionFailedException, the host's CustomData or the order's ExternalData. All tests share
 * the fixture's state, so the C2B tests each pay distinct amounts and earlier payments cannot
 * match later searches. The declaration orderer keeps the test that disposes the plug-in last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Processors;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Resources;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;
using FrontHost;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Tests
{
    /// <summary>
    /// The plug-in's jobs through the plug-in as the host stand-in loads it. The DI container is one
    /// per process, so the tests run in the order they are written and the unload comes last.
    /// </summary>
    [TestCaseOrderer("Brarovo.Front.Api.MPesa2PaymentPlugin.Tests.DeclarationOrderer", "MPesa2PaymentPlugin.Tests")]
    public class MPesa2PluginTests(PluginFixture host) : IClassFixture<PluginFixture>
    {
        /// <summary>
        /// Keys under which the plug-in registers its two payment systems; the Load test also
        /// checks their display names.
        /// </summary>
        private const string C2B = "MPesaC2BPayment";
        private const string Express = "MPesaExpressPayment";

        /// <summary>
        /// xUnit builds a new class instance per test, so each test reads only its own cashier
        /// screen text.
        /// </summary>
        private readonly StringWriter _cashierScreen = new StringWriter();

        /// <summary>
        /// Single throws when the key is registered none or several times.
        /// </summary>
        private IPaymentProcessor PaymentSystem(string key) => host.Operations.PaymentSystems.Single(p => p.PaymentSystemKey == key);

        /// <summary>
        /// Pays the order as the host does, the cashier giving the answers line by line.
        /// </summary>
        private PaymentDataContext Pay(string key, decimal sum, Order order, string answers = "")
        {
            // Collects what the processor reports, such as InfoForReports.
            var context = new PaymentDataContext();
            // A fresh Guid per call; each newline-ended line of answers is one cashier reply, read
            // in order.
            PaymentSystem(key).Pay(sum, order, null, Guid.NewGuid(), null, null, host.Operations, null,
                new ViewManager(new StringReader(answers), _cashierScreen), context);
            return context;
        }

        /// <summary>
        /// Runs every registered cheque processor's after-print hook for a cheque of this order, as
        /// printing its receipt would.
        /// </summary>
        private void PrintReceipt(Order order) => host.Operations.ChequeTaskProcessors.ForEach(p =>
            p.AfterDoChequeAction(new ChequeTask { OrderId = order.Id }, new PostResult(), null, host.Operations, null));

        /// <summary>
        /// True only when a single stored value contains every detail as a quoted JSON string, e.g.
        /// "\"254711000101\"".
        /// </summary>
        private bool DetailsStored(params string[] details) =>
            host.Operations.CustomData.Values.Any(v => details.All(d => v.Contains($"\"{d}\"")));

        [Fact]
        public void Load_RegistersEnabledPaymentSystemsChequeProcessorAndCultureSubscription()
        {
            // Sequence equality also checks order: C2B first, then Express.
            Assert.Equal([(C2B, "M-Pesa C2B payment"), (Express, "M-Pesa Express payment")],
                host.Operations.PaymentSystems.Select(p => (p.PaymentSystemKey, p.PaymentSystemName)));
            Assert.Single(host.Operations.ChequeTaskProcessors);
            Assert.True(host.Notifications.CultureChanged.HasObservers);
        }

        [Fact]
        public void DisabledPaymentSystem_RegistersNothing()
        {
            // A processor built with C2B disabled must not appear among the registered systems.
            using var c2b = new C2BPayment(new SettingsService { EnableC2B = false }, null);

            Assert.DoesNotContain(c2b, host.Operations.PaymentSystems);
        }

        [Fact]
        public void C2B_FoundByAmount_ReportsTransactionAndStoresDetails()
        {
            // Amount 101 is paid in no other test, so this payment is the only match.
            string transactionId = host.CustomerPays("254711000101", 101);

            Assert.Equal(transactionId, Pay(C2B, 101, host.Operations.CreateOrder()).InfoForReports);
            Assert.True(DetailsStored("254711000101", transactionId));
        }

        [Fact]
        public void C2B_SeveralMatches_AsksLastDigitsUntilTheirCountIsRight()
        {
            // Two payments of 102 from phones ending 111 and 222 make the amount ambiguous.
            host.CustomerPays("254711000111", 102);
            string transactionId = host.CustomerPays("254711000222", 102);

            // "12" is rejected as too few digits and the message asks for 3; "222" then picks the
            // second payment.
            Assert.Equal(transactionId, Pay(C2B, 102, host.Operations.CreateOrder(), "12\n222\n").InfoForReports);
            Assert.Contains(string.Format(Language.ErrLastDigitsCount, 3), _cashierScreen.ToString());
        }

        [Fact]
        public void C2B_NotFound_ShowsTheGatewayReason()
        {
            // Nothing was paid for 103; the gateway's reason, naming the fixture's short code
            // 600000, becomes the message.
            var error = Assert.Throws<PaymentActionFailedException>(() => Pay(C2B, 103, host.Operations.CreateOrder()));

            Assert.Equal("No payment of 103 to 600000 matches", error.Message);
        }

        [Fact]
        public void C2B_EveryScenarioFailing_AsksForTheManagerAndClearsTheOrderDetails()
        {
            // The first payment of 104 stores details for this order before the failing second
            // payment.
            var order = host.Operations.CreateOrder();
            string firstTransactionId = host.CustomerPays("254711000104", 104);
            Pay(C2B, 104, order);
            // Both phones end in 777, so the digits cannot single one out.
            host.CustomerPays("254700000777", 105);
            host.CustomerPays("254711000777", 105);

            // The digits match both payments and the transaction code is cancelled.
            var error = Assert.Throws<PaymentActionFailedException>(() => Pay(C2B, 105, order, "777\n\n"));

            // Once every way of finding the payment fails, the cashier is sent to the manager.
            Assert.Equal(Language.ErrContactManager, error.Message);
            // The failed second payment also removes the details stored for this order by the
            // first.
            Assert.False(DetailsStored(firstTransactionId));
        }

        [Fact]
        public void Express_Accepted_ReportsCheckoutRequestAndStoresDetails()
        {
            // The answer has a leading plus, but the stored phone below is checked without it.
            var context = Pay(Express, 300, host.Operations.CreateOrder(), "+254722000001\n");

            Assert.StartsWith("ws_CO_", context.InfoForReports);
            Assert.True(DetailsStored("254722000001", context.InfoForReports));
        }

        [Fact]
        public void Express_DeclinedOrPhoneCancelled_ShowsWhy()
        {
            // 5000 exceeds the wallet balance of 1000 the fixture gives the server, so the request
            // is accepted but the result declines.
            var declined = Assert.Throws<PaymentActionFailedException>(() => Pay(Express, 5000, host.Operations.CreateOrder(), "254722000002\n"));
            // An empty answer line leaves the phone number unset.
            var cancelled = Assert.Throws<PaymentActionFailedException>(() => Pay(Express, 10, host.Operations.CreateOrder(), "\n"));

            // Response and result descriptions are joined by a newline, spelled as the server
            // sends them.
            Assert.Equal("Response: The service request has been accepted successsfully.\nResult: The balance is insufficient for the transaction.", declined.Message);
            Assert.Equal(Language.PhoneNumberRequired, cancelled.Message);
        }

        [Fact]
        public void Receipt_AttachesStoredDetailsAsPublicExtData_AndLeavesOrdersWithoutDetailsAlone()
        {
            string transactionId = host.CustomerPays("254711000106", 106);
            var paid = host.Operations.CreateOrder();
            var unpaid = host.Operations.CreateOrder();
            Pay(C2B, 106, paid);

            PrintReceipt(paid);
            PrintReceipt(unpaid);

            Assert.True(paid.ExternalData["ExtData"].IsPublic);
            // The C2B transaction id is stored under the CheckoutRequestID key.
            Assert.Equal($"{{\"Phone\":\"254711000106\",\"CheckoutRequestID\":\"{transactionId}\"}}", paid.ExternalData["ExtData"].Value);
            // Printing the receipt moves the details out of custom data.
            Assert.False(DetailsStored(transactionId));
            Assert.Empty(unpaid.ExternalData);
        }

        [Fact]
        public void Return_IsAcceptedAndLogged()
        {
            var order = host.Operations.CreateOrder();

            // Only the log line is checked; the return is made with Guid.Empty and mostly null
            // arguments.
            PaymentSystem(C2B).ReturnPayment(50, order.Id, Guid.Empty, Guid.NewGuid(), null, null, null, null, new PaymentDataContext());

            Assert.Contains($"Return payment for order #{order.Id}", host.Log.ToString());
        }

        [Fact]
        public void CultureChange_TakesTheAnnouncedCultureElseTheTerminals()
        {
            var french = CultureInfo.GetCultureInfo("fr-FR");

            // Both current cultures take the announced pair.
            host.Notifications.CultureChanged.OnNext(Tuple.Create(french, french));
            Assert.Equal((french, french), (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture));

            // With nulls the UI culture falls back to the terminal's, which these tests expect to
            // be en-KE.
            host.Notifications.CultureChanged.OnNext(Tuple.Create<CultureInfo, CultureInfo>(null, null));
            Assert.Equal("en-KE", CultureInfo.CurrentUICulture.Name);
        }

        [Fact]
        public void Unload_UnregistersPaymentSystemsAndStopsTheDIHost()
        {
            // Disposes the one plug-in shared by the class, which is why this test must run last.
            host.Plugin.Dispose();

            Assert.Empty(host.Operations.PaymentSystems);
            // The DI host is stopped, so resolving services from it throws.
            Assert.Throws<ObjectDisposedException>(() => DIContainer.Instance.ServiceHost.Services.GetService(typeof(SettingsService)));
        }
    }

    /// <summary>
    /// Orders the tests of a class as they are written.
    /// </summary>
    public class DeclarationOrderer : ITestCaseOrderer
    {
        /// <summary>
        /// Methods' metadata tokens follow their declaration order in the class; the cast fails for
        /// test cases that are not reflection-based.
        /// </summary>
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
    }
}
