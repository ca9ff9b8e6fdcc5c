// Stand-in for the POS front program's plug-in API (the host's library): data types the plug-in
// uses, written from its callers.
using System;
using System.Globalization;

namespace Brarovo.Front.Api.Data.Common
{
    /// <summary>
    /// A value attached to an order; public data goes to the reports.
    /// </summary>
    public class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPublic)
        {
            Value = value;
            IsPublic = isPublic;
        }

        public string Value { get; }

        public bool IsPublic { get; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }
    }

    public interface IPaymentItem
    {
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public interface IPaymentDataContext
    {
        /// <summary>
        /// Stores the payment's info for the reports under the payment system's key.
        /// </summary>
        void SetInfoForReports(string info, string key);
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    /// <summary>
    /// Credentials the host acts under.
    /// </summary>
    public class Credentials
    {
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }

    public class HostTerminalSettings
    {
        public CultureInfo Culture { get; set; }

        public CultureInfo UICulture { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.View
{
    /// <summary>
    /// What an input dialog gives back; null when the cashier cancels.
    /// </summary>
    public abstract class InputDialogResult
    {
    }

    public class PhoneInputDialogResult : InputDialogResult
    {
        public string PhoneNumber { get; set; }
    }

    public class NumberInputDialogResult : InputDialogResult
    {
        public long Number { get; set; }
    }

    public class ExtendedInputDialogSettings
    {
        public bool EnablePhone { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class PostResult
    {
    }

    public class BeforeDoChequeActionResult
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
    }

    public class Ffd11CorrectionTask
    {
    }
}
