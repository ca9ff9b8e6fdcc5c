using System.Globalization;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions
{
    /// <summary>
    /// Предоставляет методы расширения для типа <c>decimal</c>.
    /// </summary>
    internal static class DecimalExtension
    {
        /// <summary>
        /// Конвертирует сумму в строку.
        /// Разделение целой и десятичныой частей разделяется точкой.
        /// </summary>
        /// <param name="val">Сумма.</param>
        /// <returns>Строка с суммой.</returns>
        internal static string ToMoneyString(this decimal val) => val.ToString(CultureInfo.InvariantCulture);
    }
}
