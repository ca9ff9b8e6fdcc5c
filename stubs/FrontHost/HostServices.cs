// Stand-in for the POS front program's services that it hands to a plug-in through PluginContext:
// a console log, in-memory operations (orders, custom data, registrations), culture notifications
// and dialogs answered line by line from a reader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace FrontHost
{
    public class ConsoleLog(TextWriter writer) : ILog
    {
        public void Info(string message) => writer.WriteLine($"INFO  {message}");
        public void Warn(string message) => writer.WriteLine($"WARN  {message}");
        public void Error(string message) => writer.WriteLine($"ERROR {message}");
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();

        public int Number { get; init; }

        public Dictionary<string, ExternalDataItem> ExternalData { get; } = new Dictionary<string, ExternalDataItem>();
    }

    public class PaymentDataContext : IPaymentDataContext
    {
        public string InfoForReports { get; private set; }

        /// <summary>
        /// The key argument is ignored, and each call overwrites the single stored value. The
        /// interface's contract stores the info under the payment system's key.
        /// </summary>
        public void SetInfoForReports(string info, string key) => InfoForReports = info;
    }

    public class OperationService : IOperationService
    {
        public List<Order> Orders { get; } = new List<Order>();

        public Dictionary<string, string> CustomData { get; } = new Dictionary<string, string>();

        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();

        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();

        public HostTerminalSettings TerminalSettings { get; } = new HostTerminalSettings
        {
            Culture = CultureInfo.GetCultureInfo("en-KE"),
            UICulture = CultureInfo.GetCultureInfo("en-KE")
        };

        public Order CreateOrder()
        {
            var order = new Order { Number = Orders.Count + 1 };
            Orders.Add(order);
            return order;
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            PaymentSystems.Add(paymentProcessor);
            return Disposable.Create(() => PaymentSystems.Remove(paymentProcessor));
        }

        public void RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => ChequeTaskProcessors.Add(chequeTaskProcessor);

        public HostTerminalSettings GetHostTerminalSettings() => TerminalSettings;

        public void AddOrUpdateCustomData(string key, string data) => CustomData[key] = data;

        public string TryGetCustomData(string key) => CustomData.GetValueOrDefault(key);

        public void TryRemoveCustomData(string key) => CustomData.Remove(key);

        public IOrder TryGetOrderById(Guid orderId) => Orders.Find(o => o.Id == orderId);

        public Credentials GetDefaultCredentials() => new Credentials();

        public void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, Credentials credentials) =>
            ((Order)order).ExternalData[key] = item;
    }

    public class NotificationService : INotificationService
    {
        public Subject<Tuple<CultureInfo, CultureInfo>> CultureChanged { get; } = new Subject<Tuple<CultureInfo, CultureInfo>>();

        public IObservable<Tuple<CultureInfo, CultureInfo>> CurrentCultureChanged => CultureChanged;
    }

    /// <summary>
    /// Prints each dialog's title and takes the next line as the answer; an empty line cancels.
    /// </summary>
    public class ViewManager(TextReader input, TextWriter output) : IViewManager
    {
        private string Ask(string title)
        {
            output.WriteLine($"[{title}]");
            string answer = input.ReadLine()?.Trim();
            return string.IsNullOrEmpty(answer) ? null : answer;
        }

        public InputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings) =>
            Ask($"{title} ({hint})") is { } phone ? new PhoneInputDialogResult { PhoneNumber = phone } : null;

        public InputDialogResult ShowInputDialog(string title, InputDialogTypes type) =>
            long.TryParse(Ask(title), out long number) ? new NumberInputDialogResult { Number = number } : null;

        public void ShowOkPopup(string title, string message) => output.WriteLine($"[{title}] {message}");

        public string ShowKeyboard(string title, string initialText) => Ask(title);
    }
}
