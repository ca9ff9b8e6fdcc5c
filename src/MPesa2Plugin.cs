/*
 * Installs a shared synchronization context on the constructing thread, then hands the plugin's
 * composite disposable to the Subscribe extension. Dispose passes the same collection to
 * Unsubscribe.
 */
using System.Reactive.Disposables;
using System.Threading;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin
{

    [PluginLicenseModuleId(21074718)]
    public class MPesa2Plugin : IFrontPlugin
    {
        /// <summary>
        /// Static, so every plugin instance and any code reading this field share the one context.
        /// </summary>
        internal static readonly SynchronizationContext MainSynchronizationContext = new SynchronizationContext();

        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        public MPesa2Plugin()
        {
            // Set before Subscribe runs, so this context is already current on this thread during
            // that call.
            SynchronizationContext.SetSynchronizationContext(MainSynchronizationContext);
            try
            {
                subscriptions.Subscribe();
            }
            catch (System.Exception ex)
            {
                // A startup failure is only logged, so construction still completes and Dispose
                // can still be called.
                PluginContext.Log.Error(ex.ToString());
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            subscriptions.Unsubscribe();
        }
        #endregion
    }
}
