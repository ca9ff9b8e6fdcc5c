// Stand-in for the POS front program: loads the plug-in as the POS does and turns cashier commands
// from standard input into the host's calls. It models no licensing and grants none.
using System;
using System.Globalization;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin;

namespace FrontHost
{
    public static class Program
    {
        private const string Usage = "commands: pay KEY SUM | receipt ORDER | return KEY SUM ORDER | culture [NAME] | exit";

        public static void Main()
        {
            var operations = new OperationService();
            var notifications = new NotificationService();
            var viewManager = new ViewManager(Console.In, Console.Out);
            PluginContext.Log = new ConsoleLog(Console.Error);
            PluginContext.Operations = operations;
            PluginContext.Notifications = notifications;

            var plugin = new MPesa2Plugin();
            ShowRegistered(operations);
            Console.WriteLine(Usage);

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words.FirstOrDefault())
                    {
                        case "pay":
                            var order = operations.CreateOrder();
                            var context = new PaymentDataContext();
                            Console.WriteLine($"order #{order.Number}");
                            PaymentSystem(operations, words[1]).Pay(decimal.Parse(words[2], CultureInfo.InvariantCulture), order, null,
                                Guid.NewGuid(), null, null, operations, null, viewManager, context);
                            Console.WriteLine($"order #{order.Number} paid, report info: {context.InfoForReports}");
                            break;
                        case "receipt":
                            var printed = operations.Orders.Single(o => o.Number == int.Parse(words[1]));
                            operations.ChequeTaskProcessors.ForEach(p =>
                                p.AfterDoChequeAction(new ChequeTask { OrderId = printed.Id }, new PostResult(), null, operations, viewManager));
                            Console.WriteLine($"order #{printed.Number} external data: " + string.Join(", ",
                                printed.ExternalData.Select(d => $"{d.Key} = {d.Value.Value} (public: {d.Value.IsPublic})")));
                            break;
                        case "return":
                            var returned = operations.Orders.Single(o => o.Number == int.Parse(words[3]));
                            PaymentSystem(operations, words[1]).ReturnPayment(decimal.Parse(words[2], CultureInfo.InvariantCulture), returned.Id,
                                Guid.Empty, Guid.NewGuid(), null, null, null, viewManager, new PaymentDataContext());
                            Console.WriteLine($"order #{returned.Number} return accepted");
                            break;
                        case "culture":
                            var culture = words.Length > 1 ? CultureInfo.GetCultureInfo(words[1]) : null;
                            notifications.CultureChanged.OnNext(Tuple.Create(culture, culture));
                            Console.WriteLine($"culture: {CultureInfo.CurrentCulture.Name}, UI culture: {CultureInfo.CurrentUICulture.Name}");
                            break;
                        case null:
                            break;
                        default:
                            Console.WriteLine(Usage);
                            break;
                    }
                }
                catch (PaymentActionFailedException e)
                {
                    Console.WriteLine($"payment failed: {e.Message}");
                }
                catch (Exception)
                {
                    Console.WriteLine(Usage);
                }
            }

            plugin.Dispose();
            Console.WriteLine("plug-in unloaded");
            ShowRegistered(operations);
        }

        private static IPaymentProcessor PaymentSystem(OperationService operations, string key) =>
            operations.PaymentSystems.Single(p => p.PaymentSystemKey == key);

        private static void ShowRegistered(OperationService operations)
        {
            Console.WriteLine("payment systems: " + string.Join(", ", operations.PaymentSystems.Select(p => $"{p.PaymentSystemKey} ({p.PaymentSystemName})")));
            Console.WriteLine($"cheque task processors: {operations.ChequeTaskProcessors.Count}");
        }
    }
}
