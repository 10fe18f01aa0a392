// Stand-in of MvvmCross.Platforms.Android.Core: the Android setup, run once per process by the start activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup
    {
        private static MvxAndroidSetup sInstance;

        public Context ApplicationContext { get; private set; }

        public virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };

        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);

        protected abstract IMvxAndroidViewPresenter CreateViewPresenter();

        protected virtual ILoggerFactory CreateLogFactory() => null;

        protected virtual ILoggerProvider CreateLogProvider() => null;

        // Finds the app's setup class (the one subclass of MvxAndroidSetup in the app's assembly) and runs it, once.
        internal static void EnsureInitialized(Context aApplicationContext, Assembly aAppAssembly)
        {
            if (sInstance != null) return;
            var type = aAppAssembly.GetTypes().Single(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
            sInstance = (MvxAndroidSetup)Activator.CreateInstance(type);
            sInstance.Initialize(aApplicationContext);
        }

        private void Initialize(Context aApplicationContext)
        {
            ApplicationContext = aApplicationContext;
            var ioc = Mvx.IoCProvider;
            // This stub registers only the dispatcher, the log factory, the app and the presenter.
            // MvvmCross setup also registers many more services, such as navigation and bindings.
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new MainThreadDispatcher());
            var logFactory = CreateLogFactory();
            var logProvider = CreateLogProvider();
            if (logFactory != null)
            {
                if (logProvider != null) logFactory.AddProvider(logProvider);
                ioc.RegisterSingleton(logFactory);
            }
            var app = CreateApp(ioc);
            ioc.RegisterSingleton(app);
            app.Initialize();
            var presenter = CreateViewPresenter();
            ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
            ioc.RegisterSingleton(presenter);
        }

        // Posts work to the main-thread queue; runs it in place when already on the main thread (or when there is no queue).
        private sealed class MainThreadDispatcher : IMvxMainThreadAsyncDispatcher
        {
            public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
            {
                var main = Looper.MainLooper;
                if (main == null || main.Thread == System.Threading.Thread.CurrentThread)
                {
                    Run(action, maskExceptions);
                    return Task.CompletedTask;
                }
                var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                new Handler(main).Post(() =>
                {
                    try
                    {
                        Run(action, maskExceptions);
                        done.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                });
                return done.Task;
            }

            private static void Run(Action aAction, bool aMaskExceptions)
            {
                try
                {
                    aAction();
                }
                catch (Exception) when (aMaskExceptions)
                {
                }
            }
        }
    }
}
