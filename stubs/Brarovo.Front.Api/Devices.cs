// Stand-in for the POS front program's plug-in API (the host's library): UI, devices, attributes and
// exceptions the plug-in uses, written from its callers.
using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Devices
{
    /// <summary>
    /// Hooks the host calls around cash register actions.
    /// </summary>
    public interface IChequeTaskProcessor
    {
        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
    }
}

namespace Brarovo.Front.Api.Extensions
{
    public class CashRegisterChequeExtensions
    {
    }
}

namespace Brarovo.Front.Api.UI
{
    public enum InputDialogTypes
    {
        NumberDialog
    }

    /// <summary>
    /// Dialogs shown to the cashier.
    /// </summary>
    public interface IViewManager
    {
        InputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings);
        InputDialogResult ShowInputDialog(string title, InputDialogTypes type);
        void ShowOkPopup(string title, string message);
        /// <summary>
        /// Null when the cashier cancels.
        /// </summary>
        string ShowKeyboard(string title, string initialText);
    }
}

namespace Brarovo.Front.Api.Attributes
{
    /// <summary>
    /// The licence module the host checks before it loads the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    /// <summary>
    /// A payment failed; the host shows the message to the cashier.
    /// </summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }
}
