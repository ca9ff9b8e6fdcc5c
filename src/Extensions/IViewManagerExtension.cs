using Brarovo.Front.Api.Data.View;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Resources;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions
{
    /// <summary>
    /// Предоставляет методы расширения для интерфейса <see cref="IViewManager" />.
    /// </summary>
    internal static class IViewManagerExtension
    {
        /// <summary>
        /// Получает номер телефона.
        /// </summary>
        /// <param name="viewManager">View manager.</param>
        /// <returns>Номер телефона.</returns>
        internal static string GetPhone(this IViewManager viewManager)
        {
            // A cancelled dialog, or any other result type, turns into null through "as".
            var phoneDialogResult = viewManager.ShowExtendedInputDialog(Language.PhoneLabel, Language.PhoneHint,
                new ExtendedInputDialogSettings { EnablePhone = true }) as PhoneInputDialogResult;

            if (phoneDialogResult is null)
                throw new PaymentActionFailedException(Language.PhoneNumberRequired);

            // Every "+" is removed, not only a leading one; "+12345" becomes "12345".
            return phoneDialogResult.PhoneNumber.Replace("+", string.Empty);
        }

        /// <summary>
        /// Gets the last digits.
        /// </summary>
        /// <param name="viewManager">The view manager.</param>
        /// <param name="count">The count.</param>
        /// <exception cref="Brarovo.Front.Api.Exceptions.PaymentActionFailedException">Введите последние 3 цифры мобильного телефона, указанного на сайте.</exception>
        internal static string GetLastDigits(this IViewManager viewManager, int count = 3)
        {
            // Repeats until the length matches or the cashier cancels. There is no attempt limit.
            while (true)
            {
                // Cancel ends the loop with an exception instead of returning.
                var result = viewManager.ShowInputDialog(Language.EnterLastDigits, InputDialogTypes.NumberDialog) as
                    NumberInputDialogResult ?? throw new PaymentActionFailedException(Language.PhoneNumberRequired);

                // Only the character count is checked. With count 3, "123" passes, while "12" or
                // "1234" shows an error and asks again.
                var lastDigits = result.Number.ToString();
                if (lastDigits.Length == count)
                    return lastDigits;

                viewManager.ShowOkPopup(Language.IncorrectInput, string.Format(Language.ErrLastDigitsCount, count));
            }
        }
    }
}
