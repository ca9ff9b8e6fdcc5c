using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions
{
    /// <summary>
    /// Предоставляет методы расширения для исключений.
    /// </summary>
    internal static class ExceptionExtension
    {
        /// <summary>
        /// Передает исключение в основной поток.
        /// </summary>
        /// <param name="aggregateException">The aggregate exception.</param>
        private static void RethrowExceptionToMainThread(AggregateException aggregateException)
        {
            if (aggregateException == null)
                return;

            // GetBaseException unwraps to the innermost cause. Capture keeps its original stack
            // trace for the rethrow.
            var ed = ExceptionDispatchInfo.Capture(aggregateException.GetBaseException());
            // The throw runs on the main context, not on the pool thread where the fault would
            // otherwise go unobserved.
            MPesa2Plugin.MainSynchronizationContext.Post(ex => ((ExceptionDispatchInfo)ex).Throw(), ed);
        }

        /// <summary>
        /// Выкидывает исключение в основной поток.
        /// </summary>
        internal static void RethrowExceptionToMainThread(this Task task)
        {
            // OnlyOnFaulted skips tasks that succeed or are cancelled.
            task.ContinueWith(failedTask => { RethrowExceptionToMainThread(failedTask.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
