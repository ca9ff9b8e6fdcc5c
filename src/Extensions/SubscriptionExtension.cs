/*
 * Hooks the plugin's lifetime onto a CompositeDisposable. Subscribe puts the DI container and a
 * culture-change handler into the composite, then resolves every IPaymentProcessor so each one is
 * built. Unsubscribe disposes the composite, which disposes the container and ends the culture
 * subscription.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using Microsoft.Extensions.DependencyInjection;

namespace Brarovo.Front.Api.MPesa2PaymentPlugin.Extensions
{
    /// <summary>
    /// Предоставляет методы расширения для подписок.
    /// </summary>
    internal static class SubscriptionExtension
	{
		/// <summary>
		/// Both services are read from PluginContext once, when this class is initialized, so
		/// PluginContext must be ready before Subscribe is first called.
		/// </summary>
		private static readonly IOperationService operationService = PluginContext.Operations;
		private static readonly INotificationService notificationService = PluginContext.Notifications;

		/// <summary>
		/// Регистрация обработчиков событий.
		/// </summary>
		internal static void Subscribe(this CompositeDisposable subscriptions)
		{

			// Adding the container here means Unsubscribe also disposes it, along with the
			// processors it owns.
			subscriptions.Add(DIContainer.Instance);
			subscriptions.Add(notificationService.CurrentCultureChanged.Subscribe(
				cultures => ReinitializeCultureSubscribe(cultures.Item1, cultures.Item2)));

			// Регистрация провайдеров
			DIContainer.Instance.ServiceHost.Services.GetServices<IPaymentProcessor>();
		}

		/// <summary>
		/// When the event supplies no cultures at all, the terminal's configured culture and UI
		/// culture are used instead.
		/// </summary>
		private static void ReinitializeCultureSubscribe(CultureInfo culture = null, CultureInfo uiCulture = null)
		{
			if (culture == null && uiCulture == null)
			{
				var terminalOptions = operationService.GetHostTerminalSettings();
				culture = terminalOptions.Culture;
				uiCulture = terminalOptions.UICulture;
			}

			CultureInfo.CurrentCulture = culture;
			CultureInfo.CurrentUICulture = uiCulture;
			// Setting the default thread cultures as well makes threads started later use the new
			// culture, not only the calling thread.
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
		}

		/// <summary>
		/// Отмена подписки на события.
		/// </summary>
		internal static void Unsubscribe(this CompositeDisposable subscriptions) => subscriptions.Dispose();
	}
}
