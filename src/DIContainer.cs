/*
 * Builds one lazily created, process-wide generic host whose service provider supplies the
 * plugin's settings, payment processors, HTTP API clients and managers. The first read of Instance
 * runs the constructor, which registers every service, builds the host and starts it, so later
 * lookups go through that running host. Callers either fetch a registered hosted service or have
 * an unregistered type built with its constructor arguments taken from the container. Disposing
 * the container disposes the host.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Processors;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.Daraja;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.API.ICS;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.Cfg;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PaymentPipelineManager.Search;
using Brarovo.Front.Api.MPesa2PaymentPlugin.Services.PublicDataManager;
using System;
using System.Linq;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin
{
    internal class DIContainer : IDisposable
    {

        #region DIContainer singleton

        static DIContainer _instance;
        internal static DIContainer Instance => _instance ?? (_instance = new DIContainer());
        private DIContainer()
        {
            var hostBuilder = Host.CreateDefaultBuilder();
            hostBuilder.ConfigureServices(RegisterServices);
            ServiceHost = hostBuilder.Build();
            // Starting the host runs any registered hosted services before Instance returns.
            ServiceHost.Start();
        }

        #endregion

        #region Properties

        internal IHost ServiceHost { get; private set; }

        #endregion

        #region Registration

        private static void RegisterServices(
            HostBuilderContext context,
            IServiceCollection services)
        {
            // Add Services
            services.AddSingleton<SettingsService>();

            // Both processors share one service type, so injecting IEnumerable<IPaymentProcessor>
            // yields both, while a single IPaymentProcessor resolves to the last registration,
            // ExpressPayment.
            services.AddSingleton<IPaymentProcessor, C2BPayment>();
            services.AddSingleton<IPaymentProcessor, ExpressPayment>();

            // Typed clients get an HttpClient from the factory and are resolved as transient
            // instances.
            services.AddHttpClient<IICSApi, ICSApi>();
            services.AddHttpClient<IDarajaApi, DarajaApi>();

            // Add Managers
            services.AddSingleton<ISearchFactory, SearchFactory>();
            services.AddSingleton<IMPesaManager, MPesaManager>();

            services.AddSingleton<IOlapDataManager, OlapDataManager>();
        }

        #endregion

        #region Public APIs

        public T GetHostedService<T>()
        {
            // Scans only IHostedService registrations; when none is a T, a reference-type T gets
            // null.
            return (T)ServiceHost
                .Services
                .GetServices<IHostedService>()
                .FirstOrDefault(s => s is T);
        }

        public T CreateService<T>()
        {
            // T itself need not be registered; only its constructor parameters are resolved from
            // the container.
            return ActivatorUtilities.CreateInstance<T>(Instance.ServiceHost.Services);
        }

        #endregion


        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat Dispose calls no-ops, so the host is disposed once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    ServiceHost.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
