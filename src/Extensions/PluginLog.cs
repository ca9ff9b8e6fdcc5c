using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions
{
    /// <summary>
    /// Предоставляет методы расширения для типа <see cref="ILog" />.
    /// </summary>
    internal static class PluginLog
    {
        /// <summary>
        /// These settings are shared by every Serialize call. Ignoring reference loops keeps cyclic
        /// objects from throwing mid-log. Enums are written by name, and indentation spreads data
        /// over several lines.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };

        /// <summary>
        /// Логирует вызов метода с указанием имени метода и файла, в котором он был вызван.
        /// </summary>
        /// <param name="log">Объект логирования.</param>
        /// <param name="functionName">Имя метода.</param>
        /// <param name="lineNumber">Строка вызова.</param>
        /// <param name="filename">Файл, в котором вызван метод.</param>
        public static void StartMethod(this ILog log, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "") =>
            log.DebugInfo("Start", null, functionName, lineNumber, filename);

        /// <summary>
        /// Логирует окончание метода.
        /// </summary>
        /// <param name="log">Объект логирования.</param>
        /// <param name="functionName">Имя метода.</param>
        /// <param name="lineNumber">Строка возврата.</param>
        /// <param name="filename">Файл, в котором был вызван метод.</param>
        public static void FinishMethod(this ILog log, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "") =>
            log.DebugInfo("Finish", null, functionName, lineNumber, filename);

        /// <summary>
        /// Логирует вызов метода с указанием имени метода и файла, в котором он был вызван, в том числе и исходные данные.
        /// </summary>
        /// <param name="log">Объект логирования.</param>
        /// <param name="text">Полезное сообщение.</param>
        /// <param name="data">Исходные данные.</param>
        /// <param name="functionName">Имя метода.</param>
        /// <param name="lineNumber">Строка вызова.</param>
        /// <param name="filename">Файл, в котором вызван метод.</param>
        public static void DebugInfo(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "") =>
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{Serialize(data)}", log.Info);

        /// <summary>
        /// Логирует вызов метода с указанием имени метода и файла, в котором он был вызван, в том числе и исходные данные.
        /// </summary>
        /// <param name="log">Объект логирования.</param>
        /// <param name="text">Полезное сообщение.</param>
        /// <param name="data">Исходные данные.</param>
        /// <param name="functionName">Имя метода.</param>
        /// <param name="lineNumber">Строка вызова.</param>
        /// <param name="filename">Файл, в котором вызван метод.</param>
        public static void DebugWarn(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "") =>
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}:{Serialize(data)}", log.Warn);

        /// <summary>
        /// Записывает в лог информацию об ошибке.
        /// </summary>
        /// <param name="log">Объект логирования.</param>
        /// <param name="text">Полезное сообщение.</param>
        /// <param name="ex">Исключение.</param>
        /// <param name="functionName">Имя метода.</param>
        /// <param name="lineNumber">Строка вызова.</param>
        /// <param name="filename">Файл, в котором вызван метод.</param>
        public static void DebugError(this ILog log, string text, Exception ex, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "") =>
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{text}: ERROR: {ex?.Message}{Environment.NewLine}{ex?.InnerException?.Message}" +
                $"{Environment.NewLine} StackTrace: {ex?.StackTrace}", log.Error);

        /// <summary>
        /// Записывает в лог информацию об ошибке.
        /// </summary>
        /// <param name="log">Объект логирования.</param>
        /// <param name="errorText">Текст ошибки.</param>
        /// <param name="data">Полезные данные.</param>
        /// <param name="functionName">Имя метода.</param>
        /// <param name="lineNumber">Строка вызова.</param>
        /// <param name="filename">Файл, в котором вызван метод.</param>
        public static void DebugError(this ILog log, string errorText = "", object data = null, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "") =>
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{errorText}: ERROR: {errorText}:{Serialize(data)}", log.Error);

        /// <summary>
        /// Сериализует объект.
        /// </summary>
        private static string Serialize(object data) => data is null ? string.Empty : $"\n{JsonConvert.SerializeObject(data, _jsonSerializerSettings)}";

        /// <summary>
        /// The final line is "base :: content". For example, StartMethod called from Pay gives
        /// "(File: ExpressPayment.cs, line: 166), Function :: Pay :: Start:". With null data the
        /// text ends at the colon; otherwise the JSON follows on a new line.
        /// </summary>
        private static void LogMessage(string baseMessage, string content, Action<string> logMethod) => logMethod?.Invoke($"{baseMessage} :: {content}");

        /// <summary>
        /// CallerFilePath is a full build path, so only the file name is kept. StartMethod and
        /// FinishMethod pass their own caller info on, so the logged location is their caller, not
        /// PluginLog.
        /// </summary>
        private static string BaseMessage(string functionName, long lineNumber, string filename) =>
            $"(File: {Path.GetFileName(filename)}, line: {lineNumber}), Function :: {functionName}";
    }
}
