/*
 * Builds the Android side of the MvvmCross app. CreateApp registers core singletons, assembles
 * platform services and returns the core App, and CreateViewPresenter supplies the view presenter.
 * Both go through one BravarexPresenterAdapter field: CreateApp registers it in IoC as the
 * Bravarex and notification presenter, and CreateViewPresenter later points it at a real
 * BravarexPresenter, so the registration does not need that presenter to exist yet. The App gets
 * the key pair as a task that completes only after the App calls back with its settings and key
 * generation finishes. Logging goes to the console through small ILoggerFactory and
 * ILoggerProvider wrappers.
 */
namespace bravarex;

using Android.App;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Android.Util;
using CyreTro.Os.App;
using global::Core.Common.Notifications;
using bravarex.Core;
using bravarex.Core.Browse.Spotify;
using bravarex.Core.ImageLoading;
using bravarex.Core.Presentation;
using bravarex.Core.ReviewPrompt;
using bravarex.Language;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CyreTro.Xen;
using AndroidComponent = Android.App.Application;
using CyreTro.Http;
using Microsoft.Maui.Networking;
using evtaFen;
using Microsoft.Maui.Devices;
using Android.OS;
using CyreTro.Os.App.HttpClients;
using CyreTro.Xen.HttpClients;
using bravarex.Core.Support;
using bravarex.SettingsUtil;

public class Setup : MvxAndroidSetup
{
    /// <summary>
    /// One adapter instance is shared by the IoC registrations in CreateApp and by the presenter
    /// returned from CreateViewPresenter, so both reach the same BravarexPresenter once it is set.
    /// </summary>
    private readonly BravarexPresenterAdapter presenterAdapter = new();

    protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider)
    {
        // Assembly metadata feeds the environment, whose AppPath and UserDataPath go into the App,
        // and also the version, product, company and release quality arguments.
        var assemblyInfo = new AssemblyInfo(typeof(Setup).Assembly);
        var environment = new CyreTro.Xen.Environment(assemblyInfo, EPlatform.Android);

        const string deviceLocalized = "";  // Empty pending review of localisation requirements
        // Release is the user-facing version string, while SdkInt is the numeric API level used
        // below.
        var softwareVersion = Android.OS.Build.VERSION.Release!;
        var apiLevel = (int)Android.OS.Build.VERSION.SdkInt;
        // The API level becomes the major part of a Version, so API 34 gives 34.0.
        var deviceSoftware = new Version(apiLevel, 0);

        // NOTE: will get a ClassLoaderContext Exception - https://devblogs.microsoft.com/xamarin/xamarin-android-upcoming-changes/, https://developer.android.com/topic/performance/vitals/launch-time#cl
        // Work-around: put inside MVX App to avoid Exception (breaks rule that 'It should not be placed in blocks that execute often, such as object constructors, onCreate lifecycle methods or onSaveInstanceState.'
        var systemInfo = new SystemInfo(EPlatform.Android, $"Android {Android.OS.Build.VERSION.Release} (API {apiLevel})", deviceLocalized, softwareVersion, deviceSoftware);

        iocProvider.RegisterSingleton<ILocalisedTextProvider>(new LocalisedTextProvider());
        iocProvider.RegisterSingleton<IViewModelRegistry>(new ViewModelRegistry());
        // Both presenter interfaces resolve to the same adapter, and BravarexPresenter registers
        // further interfaces on itself when it is constructed.
        iocProvider.RegisterSingleton<IBravarexPresenter>(presenterAdapter);
        iocProvider.RegisterSingleton<INotificationPresenter>(presenterAdapter);

        var httpFactory = ConfigureHttp();

        // This is completed from inside the settings callback below. The App receives only its
        // Task, so anything awaiting the key pair waits until that callback has run and key
        // generation has finished.
        var keyPairTcs = new TaskCompletionSource<IKeyPair>();
        // FromEventPattern attaches to Connectivity.ConnectivityChanged only while something is
        // subscribed and detaches when the subscription is disposed.
        IObservable<System.Reactive.EventPattern<ConnectivityChangedEventArgs>> connectivityWatch = Observable
            .FromEventPattern<ConnectivityChangedEventArgs>(
                h => Connectivity.ConnectivityChanged += h,
                h => Connectivity.ConnectivityChanged -= h);

        // DeviceDetails joins manufacturer and model with one space, so Maker and Model1 give
        // "Maker Model1".
        var platform = new RequiredAirablePlatformDetails
        {
            DeviceOS = "Android",
            DeviceOSVersion = DeviceInfo.VersionString,
            DeviceDetails = string.Concat(DeviceInfo.Manufacturer, " ", DeviceInfo.Model),
        };

        string dsn = "";  // The DSN is not in the source (it read "<sentry-dsn>"); empty keeps Sentry off.

        // The settings lambda passed below is the hook that wraps the core's settings in encrypted
        // settings and starts key generation.
        return new bravarex.Core.App(
            new WatchableThreadAndroid(),
            new CyreTro.Xen.Storage.FileSystem(environment),
            environment.AppPath,
            environment.UserDataPath,
            assemblyInfo.Version,
            systemInfo,
            assemblyInfo.Product,
            assemblyInfo.Company,
            assemblyInfo.ReleaseQuality,
            new NetworkInfo(),
            new ExceptionFormatter(),
            new CryptographyUtilities(),
            new FrameworkRuntime(),
            new CyreTro.Http.HttpFrameworkFactory(),
            new CyreTro.Http.HttpWatchdogFactory(),
            new HttpUtility(),
            keyPairTcs.Task,
            httpFactory,
            new ClientWebSocketFactory(),
            settings =>
            {
                // The encryption provider is built from the application context and the given
                // settings, and the key pair generator is built on the secure settings that wrap
                // them.
                var encryptionProvider = new AndroidEncryptionProvider(ApplicationContext, settings);
                var secureSettings = new AndroidSecureSettings(settings, encryptionProvider);

                var keyPairGenerator = new AndroidKeyPairGenerator(secureSettings);

                // GetKeyPair runs asynchronously, and this lambda returns at once while the
                // continuation later copies the outcome into keyPairTcs. Because of NotOnCanceled,
                // a canceled generation never runs the continuation, and the task is left
                // incomplete.
                keyPairGenerator.GetKeyPair().ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // GetBaseException unwraps the AggregateException, so whatever awaits the
                        // key pair sees the generator's own exception.
                        keyPairTcs.TrySetException(t.Exception.GetBaseException());
                    }
                    else
                    {
                        keyPairTcs.TrySetResult(t.Result);
                    }
                },
                TaskContinuationOptions.NotOnCanceled);

                // The App gets back the secure settings, not the raw ones.
                return secureSettings;
            },
            connectivityWatch,
            platform,
            sentryDsn: dsn,
            platformImageLoadingManager: new GlideImageLoadingManager()
        );
    }

    protected override IMvxAndroidViewPresenter CreateViewPresenter()
    {
        // The adapter forwards both view and notification calls to this one presenter.
        var presenter = new BravarexPresenter(AndroidViewAssemblies);
        presenterAdapter.SetPresenter(presenter);
        presenterAdapter.SetNotificationPresenter(presenter);

        // MvvmCross receives the adapter, so its view presenter is the same object that was
        // registered in CreateApp.
        return presenterAdapter;
    }

    protected override Microsoft.Extensions.Logging.ILoggerFactory CreateLogFactory()
        => new LoggerFactory();

    protected override Microsoft.Extensions.Logging.ILoggerProvider CreateLogProvider()
        => new LoggerProvider();

    private IHttpClientFactory ConfigureHttp()
    {
        var httpFactory = new HttpClientFactory(new PlatformMessageHandlerFactory());

        httpFactory.RegisterConfigurator(new PlatformNoRedirectConfigurator());
        httpFactory.RegisterConfigurator(new PlatformNoCacheConfigurator());

        return httpFactory;
    }

    #region Wrappers for setting new Presenter and NotificationPresenters.

    /// <summary>
    /// Forwards each call to targets set after construction; until SetPresenter or
    /// SetNotificationPresenter runs, the void calls do nothing.
    /// </summary>
    private class BravarexPresenterAdapter : IMvxAndroidViewPresenter, IBravarexPresenter, INotificationPresenter
    {
        private BravarexPresenter? presenter;
        private INotificationPresenter? notificationPresenter;

        public void SetPresenter(BravarexPresenter presenter)
            => this.presenter = presenter;

        public void SetNotificationPresenter(INotificationPresenter notificationPresenter)
            => this.notificationPresenter = notificationPresenter;

        public Task<bool> Show(MvxViewModelRequest request)
            => presenter?.Show(request)!;

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
            => presenter?.ChangePresentation(hint)!;

        public void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
            => presenter?.AddPresentationHintHandler<THint>(action);

        public Task<bool> Close(IMvxViewModel viewModel)
            => presenter?.Close(viewModel)!;

        public void ChangeAppTab(MvxViewModelRequest viewModelRequest, string tabKey,
            bool suggestedAnimationHint)
        {
            presenter?.ChangeAppTab(viewModelRequest, tabKey, suggestedAnimationHint);
        }

        public void ChangeModalPresentation(Dictionary<string,
            IPresentationChange> requests, bool hasFurtherChanges)
        {
            presenter?.ChangeModalPresentation(requests, hasFurtherChanges);
        }

        public void ChangeOnboardingPresentation(
            IPresentationChange requests, bool hasFurtherChanges)
        {
            presenter?.ChangeOnboardingPresentation(requests, hasFurtherChanges);
        }

        public void ChangePopoverPresentation(Dictionary<string,
            IPresentationChange> requests, bool hasFurtherChanges)
        {
            presenter?.ChangePopoverPresentation(requests, hasFurtherChanges);
        }

        public void ChangeTabPresentation(Dictionary<string,
            IPresentationChange> requests, bool hasFurtherChanges)
        {
            presenter?.ChangeTabPresentation(requests, hasFurtherChanges);
        }

        /// <summary>
        /// On BravarexPresenter this runs a forced garbage collection after all hierarchy changes
        /// have been dispatched.
        /// </summary>
        public void PresentationFinished() => presenter?.PresentationFinished();

        /// <summary>
        /// Notification calls go to a separate target, which CreateViewPresenter sets to the same
        /// BravarexPresenter.
        /// </summary>
        public void Show(INotification notification)
            => notificationPresenter?.Show(notification);

        public void Update(INotification oldNotification, INotification newNotification)
            => notificationPresenter?.Update(oldNotification, newNotification);

        public void Dismiss(INotification notification)
            => notificationPresenter?.Dismiss(notification);

        public void ShowCachedStartupNotifications()
            => notificationPresenter?.ShowCachedStartupNotifications();
    }

    #endregion

    #region Logging

    // Wrapper to allow the System String.Format to show our Log messages
    private class LoggerProvider : Microsoft.Extensions.Logging.ILoggerProvider
    {
        /// <summary>
        /// The category is ignored, and each call returns a new ConsoleLogger that behaves the same
        /// way.
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
        {
            return new ConsoleLogger();
        }

        public void Dispose()
        {}

        private class ConsoleLogger : Microsoft.Extensions.Logging.ILogger
        {
            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
            {
                // Trace is the lowest level, so Debug and everything above it is written, and only
                // Trace is dropped.
                return logLevel > Microsoft.Extensions.Logging.LogLevel.Trace;
            }

            public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, Microsoft.Extensions.Logging.EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (!IsEnabled(logLevel)) return;
                // Writes the formatted text with no newline, and a null formatter result writes
                // nothing.
                System.Console.Write(formatter(state, exception) ?? "");
            }
        }
    }

    private class LoggerFactory : Microsoft.Extensions.Logging.ILoggerFactory
    {
        public void AddProvider(Microsoft.Extensions.Logging.ILoggerProvider provider)
        {}

        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
        {
            // Builds a throwaway provider on each call, and since its CreateLogger ignores the
            // category, every category writes to the same console output.
            return new LoggerProvider()
                .CreateLogger(categoryName);
        }

        public void Dispose()
            {}
    }

    #endregion
}
