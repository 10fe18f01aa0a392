/*
 * Logs a streaming service account into every known room, or queries the rooms' login state, by
 * building a short-lived service object per room. Rooms arrive and leave through the
 * ordered-watcher callbacks, which keep a cache keyed by room id. Each public operation looks up a
 * constructor by service id and builds one service per cached room on the watchable thread. It
 * then waits for that service to reach a settled non-busy state and runs a callback with the state
 * and the preferred login method. Results are gathered from all rooms or taken from the first room
 * to finish, and the built services and cancellation registrations are disposed on the thread
 * afterwards.
 */
using Airable;
using bravarex.Core.Browse.CalmRadio;
using bravarex.Core.Browse.Qobuz;
using bravarex.Core.Browse.Tidal;
using meldaTo;
using CyreTro.Os.App;
using StreamingService;
using StreamingService.OAuth;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace bravarex.Core.Browse.Store
{
    public class HouseStreamingServicesLoginManager : IOrderedWatcher<IStandardRoom>, IDisposable
    {
        /// <summary>
        /// Upper bound, in seconds, that NextNonBusyState waits for a throttled non-busy state
        /// before failing with a TimeoutException.
        /// </summary>
        public const int kTimeoutSeconds = 30;

        readonly ILog log;
        readonly ITagManager tagManager;
        readonly IWatchableThread thread;
        readonly AirableHttpClient airableApiV2;
        readonly IOAuthFactory oAuthFactory;
        readonly AirableApiFactory airableRadioApiFactory;
        readonly ILocalisedTextProvider textProvider;
        /// <summary>
        /// Cancelled only by Dispose. Its token is passed to every operation, and
        /// ExecuteOnFirstServiceInstance links it with a per-call source.
        /// </summary>
        readonly CancellationTokenSource tokenSource;
        readonly CyreTro.Os.App.HttpClients.IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Rooms currently reported by the watcher, keyed by room id. The index given by the
        /// callbacks is not kept.
        /// </summary>
        readonly Dictionary<string, IStandardRoom> roomCache;
        /// <summary>
        /// Maps a service id such as tidalhifi.com to the method that builds that service for one
        /// room. A lookup with an unknown id fails in ConstructServiceForEachRoom.
        /// </summary>
        readonly IReadOnlyDictionary<string, ServiceCtr> serviceConstructors;

        /// <summary>
        /// Public entry point that passes null for the constructor map, so the built-in map of six
        /// services is used.
        /// </summary>
        public HouseStreamingServicesLoginManager(
            IWatchableThread thread,
            ILog log,
            ILocalisedTextProvider textProvider,
            IOAuthFactory oAuthFactory,
            AirableHttpClient airableApiV2,
            AirableApiFactory airableRadioApiFactory,
            CyreTro.Os.App.HttpClients.IHttpClientFactory httpClientFactory)
            : this(
                  thread,
                  log,
                  textProvider,
                  oAuthFactory,
                  airableApiV2,
                  airableRadioApiFactory,
                  httpClientFactory,
                  null)
        {
        }

        /// <summary>
        /// Takes an optional constructor map in place of the built-in one. Any non-null map, even
        /// an empty one, replaces the built-in map completely.
        /// </summary>
        internal HouseStreamingServicesLoginManager(
            IWatchableThread thread,
            ILog log,
            ILocalisedTextProvider textProvider,
            IOAuthFactory oAuthFactory,
            AirableHttpClient airableApiV2,
            AirableApiFactory airableRadioApiFactory,
            CyreTro.Os.App.HttpClients.IHttpClientFactory httpClientFactory,
            IReadOnlyDictionary<string, ServiceCtr> serviceConstructors)
        {
            this.log = log;
            this.thread = thread;
            this.textProvider = textProvider;
            this.oAuthFactory = oAuthFactory;
            this.airableApiV2 = airableApiV2;
            this.airableRadioApiFactory = airableRadioApiFactory;
            this.httpClientFactory = httpClientFactory;
            this.tagManager = new TagManager();
            this.tokenSource = new CancellationTokenSource();
            this.roomCache = new Dictionary<string, IStandardRoom>();
            // Keys are the service ids the public methods accept. Values are delegates over this
            // instance's Init methods, which are invoked later, once per room.
            this.serviceConstructors = serviceConstructors ?? new Dictionary<string, ServiceCtr>() {
                {
                    "tidalhifi.com",
                    new ServiceCtr(this.InitTidal)
                },
                {
                    "qobuz.com",
                    new ServiceCtr(this.InitQobuz)
                },
                {
                    "tunein.com",
                    new ServiceCtr(this.InitTuneIn)
                },
                {
                    "calmradio.com",
                    new ServiceCtr(this.InitCalmRadio)
                },
                {
                    "deezer.com",
                    new ServiceCtr(this.InitDeezer)
                },
                {
                    "airable.radio",
                    new ServiceCtr(this.InitAirableRadio)
                },
            };
        }

        #region IOrderedWatcher
        /// <summary>
        /// Open, initialised, close and move need no action, because only room membership matters
        /// to the cache.
        /// </summary>
        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedClose()
        {
        }

        /// <summary>
        /// A room whose id is already cached is replaced by the new object instead of Add raising a
        /// duplicate-key error. The index is ignored.
        /// </summary>
        public void OrderedAdd(IStandardRoom room, uint index)
        {
            if (this.roomCache.ContainsKey(room.Id))
            {
                this.roomCache.Remove(room.Id);
            }

            this.roomCache.Add(room.Id, room);
        }

        public void OrderedMove(IStandardRoom item, uint from, uint to)
        {
        }

        public void OrderedRemove(IStandardRoom room, uint index)
        {
            // Removing an id that is not cached does nothing, since Dictionary.Remove just returns
            // false.
            this.roomCache.Remove(room.Id);
        }
        #endregion

        #region Query Service

        public bool CanLogin(EStreamingServiceState state)
        {
            // The login forms, their errors and Available count as able to log in. Busy and any
            // other state do not.
            switch (state)
            {
                case EStreamingServiceState.Available:
                case EStreamingServiceState.UPLogin:
                case EStreamingServiceState.OAuthLogin:
                case EStreamingServiceState.UPLoginError:
                case EStreamingServiceState.OAuthLoginError:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Static because it looks only at the preference value. Any method other than OAuth yields
        /// false.
        /// </summary>
        public static bool SupportsOAuth(EPreferredLoginMethod credentialsType)
        {
            return credentialsType == EPreferredLoginMethod.OAuth;
        }

        /// <summary>
        /// True when at least one cached room's service settles in a state CanLogin accepts. With
        /// no rooms the result list is empty and the answer is false. A room that times out
        /// contributes the default false.
        /// </summary>
        public Task<bool> AnyDeviceCanLoginToService(string serviceId)
        {
            return this.ApplyToAllServiceInstances(serviceId, false, (service, state) =>
            {
                return Task.FromResult(this.CanLogin(state.Item1));
            }).ContinueWith(t =>
            {
                // Cancellation, for example after Dispose, is reported as false rather than as an
                // exception. A fault surfaces as its innermost exception instead of an
                // AggregateException.
                if (t.IsCanceled)
                {
                    return false;
                }
                else if (t.IsFaulted)
                {
                    throw t.Exception.GetBaseException();
                }
                else
                {
                    return t.Result.Any(v => v);
                }
            });
        }

        public Task<bool> AnyDeviceSupportsOAuth(string serviceId)
        {
            if (serviceId == "deezer.com")
            {
                // NOTE: This is a special case because Deezer makes use of
                //       OAuth exclusively so it isn't strictly a capability of
                //       the device itself (it supports OAuth over a device
                //       which doesn't support it).
                return Task.FromResult(true);
            }

            // For other services each room's preferred login method is checked, and one room
            // preferring OAuth is enough to return true.
            return this.ApplyToAllServiceInstances(serviceId, false, (ss, state) =>
            {
                return Task.FromResult(SupportsOAuth(state.Item2));
            }).ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    return false;
                }
                else if (t.IsFaulted)
                {
                    throw t.Exception.GetBaseException();
                }
                else
                {
                    return t.Result.Any(v => v);
                }
            });
        }

        /// <summary>
        /// Same per-room test as AnyDeviceSupportsOAuth but inverted: true when some room prefers a
        /// non-OAuth method, and Deezer gets no special case. A room that times out returns the
        /// default false, which v =&gt; !v counts as not supporting OAuth. So with two rooms, one
        /// preferring OAuth and the other timing out, the answer is true.
        /// </summary>
        public Task<bool> AnyDeviceDoesNotSupportOAuth(string serviceId)
        {
            return this.ApplyToAllServiceInstances(serviceId, false, (ss, state) =>
            {
                return Task.FromResult(SupportsOAuth(state.Item2));
            }).ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    return false;
                }
                else if (t.IsFaulted)
                {
                    throw t.Exception.GetBaseException();
                }
                else
                {
                    return t.Result.Any(v => !v);
                }
            });
        }
        #endregion

        #region Operate Service
        /// <summary>
        /// Sends the credentials only to rooms whose settled state CanLogin accepts, and skips the
        /// others. The call runs on the watchable thread through ScheduleTask, and a service
        /// without a username-password handler completes at once. The returned task ends when every
        /// room has been handled.
        /// </summary>
        public Task Login(string serviceId, string username, string password)
        {
            return this.ApplyToAllServiceInstances(
                serviceId,
                async (service, state) =>
                {
                    if (this.CanLogin(state.Item1))
                    {
                        await this.thread.ScheduleTask(
                            () => service.UsernamePasswordHandler?.Login(
                                username,
                                password,
                                false) ?? Task.CompletedTask)
                            .ConfigureAwait(false);
                    }
                });
        }

        /// <summary>
        /// Unlike Login, this sends the credentials to every room without checking CanLogin, so
        /// rooms in any settled non-busy state receive them.
        /// </summary>
        public Task LoginOverwrite(string serviceId, string username, string password)
        {
            return this.ApplyToAllServiceInstances(
                serviceId,
                (service, _) =>
                {
                    return this.thread.ScheduleTask(() => service.UsernamePasswordHandler?.Login(
                        username,
                        password,
                        false) ?? Task.CompletedTask);
                });
        }

        /// <summary>
        /// Verifies with whichever room finishes first and ignores the rest. The result is false if
        /// that room has no username-password handler or times out.
        /// </summary>
        public Task<bool> VerifyCredentials(string serviceId, string username, string password)
        {
            return this.ExecuteOnFirstServiceInstance(serviceId, false, (service, _) =>
            {
                return service.UsernamePasswordHandler?.Verify(
                    username,
                    password) ?? Task.FromResult(false);
            });
        }
        #endregion

        /// <summary>
        /// Adapter for callbacks with no result. Each callback is wrapped to return true so the
        /// generic overload can be reused, and the booleans are discarded.
        /// </summary>
        async Task ApplyToAllServiceInstances(
            string serviceId,
            Func<IStreamingService,
                ValueTuple<EStreamingServiceState, EPreferredLoginMethod>,
            Task> callback)
        {
            await this.ApplyToAllServiceInstances(
                serviceId,
                true,
                async (service, state) =>
                {
                    await callback(service, state);
                    return true;
                });
        }

        /// <summary>
        /// Runs the callback once per cached room and waits for all of them. If any room's task
        /// faults, WhenAll faults. If none fault but one is cancelled, it ends cancelled.
        /// </summary>
        async Task<IEnumerable<T>> ApplyToAllServiceInstances<T>(
            string serviceId,
            T defaultResult,
            Func<IStreamingService, ValueTuple<EStreamingServiceState, EPreferredLoginMethod>, Task<T>> callback)
        {
            // Uses the manager-wide token, so only Dispose can cancel these calls; there is no
            // per-call cancellation.
            CancellationToken cancellationToken = this.tokenSource.Token;
            (IEnumerable<Task<T>> tasks, IEnumerable<IDisposable> cancellationWatchers, IEnumerable<IDisposable> constructedServices) = this.ConstructServiceForEachRoom(serviceId, cancellationToken, defaultResult, callback);

            try
            {
                return await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            finally
            {
                // Cleanup is queued on the watchable thread, the same thread that fills
                // constructedServices. It runs whether the wait succeeded or threw.
                this.thread.Schedule(() =>
                {
                    //  Dispose constructed services now login has completed.
                    foreach (var service in constructedServices)
                    {
                        service.Dispose();
                    }

                    foreach (var cancellationWatcher in cancellationWatchers)
                    {
                        cancellationWatcher.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// Builds a service in every room but returns the outcome of whichever room task completes
        /// first, whether that is a result, an exception or a cancellation. The remaining rooms are
        /// cancelled afterwards.
        /// </summary>
        async Task<T> ExecuteOnFirstServiceInstance<T>(
            string serviceId,
            T defaultResult,
            Func<IStreamingService, ValueTuple<EStreamingServiceState, EPreferredLoginMethod>, Task<T>> callback)
        {
            var cts = new CancellationTokenSource();
            // The linked token trips when either the per-call source or the manager's source is
            // cancelled. This lets the remaining rooms be stopped without affecting other
            // operations.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, this.tokenSource.Token);
            CancellationToken cancellationToken = linkedTokenSource.Token;
            (IEnumerable<Task<T>> tasks, IEnumerable<IDisposable> cancellationWatchers, IEnumerable<IDisposable> constructedServices) = this.ConstructServiceForEachRoom(serviceId, cancellationToken, defaultResult, callback);

            try
            {
                // The outer await yields the first finished task, and the inner await unwraps its
                // value or rethrows its error.
                return await (await Task.WhenAny<T>(tasks).ConfigureAwait(false)).ConfigureAwait(false);
            }
            finally
            {
                // Cancelling here stops rooms that are still waiting. Queued constructions skip
                // their work, pending completion sources become cancelled, and continuations given
                // this token do not run.
                cts.Cancel();
                cts.Dispose();
                linkedTokenSource.Cancel();
                linkedTokenSource.Dispose();
                this.thread.Schedule(() =>
                {
                    //  Dispose constructed services now login has completed.
                    foreach (var service in constructedServices)
                    {
                        service.Dispose();
                    }
                    foreach (var cancellationWatcher in cancellationWatchers)
                    {
                        cancellationWatcher.Dispose();
                    }
                });
            }
        }

        /// <summary>
        /// Waits for the service to settle, then runs the callback with its state. An
        /// already-cancelled token, or a TimeoutException while waiting, gives defaultResult; other
        /// errors propagate.
        /// </summary>
        Task<T> ApplyToServiceInstance<T>(
            IStreamingService service,
            CancellationToken token,
            T defaultResult,
            Func<IStreamingService, ValueTuple<EStreamingServiceState, EPreferredLoginMethod>, Task<T>> callback)
        {
            if (token.IsCancellationRequested)
            {
                return Task.FromResult(defaultResult);
            }

            // ContinueWith with an async lambda produces a task of a task, which Unwrap flattens.
            // Passing the token makes the continuation cancelled if cancellation arrives before it
            // starts.
            return this.NextNonBusyState(service).ContinueWith(async t =>
            {
                if (t.IsFaulted)
                {
                    Exception exception = t.Exception.GetBaseException();
                    if (exception is TimeoutException)
                    {
                        this.log.With("HouseStreamingServiceWatcher", "ApplyToServiceInstance")
                            .Write($"Timeout waiting for streaming service {service.ServiceId} to initialize");
                        return defaultResult;
                    }
                    else
                    {
                        throw exception;
                    }
                }

                return await callback(service, t.Result).ConfigureAwait(false);
            }, token).Unwrap();
        }

        /// <summary>
        /// Resolves with the first pair of state and preferred login method that stays non-busy for
        /// 500 ms. CombineLatest emits only after both observables have produced a value. Busy
        /// values are dropped before throttling, so a short Busy spell does not restart the wait.
        /// For example, Available at 0.2 s, Busy at 0.4 s and then nothing resolves with Available
        /// at 0.7 s. If nothing settles within kTimeoutSeconds, the task faults with
        /// TimeoutException.
        /// </summary>
        async Task<ValueTuple<EStreamingServiceState, EPreferredLoginMethod>> NextNonBusyState(IStreamingService service)
        {
            return await service.CombinedState
                .Select(s => s.State)
                .CombineLatest(
                    service.PreferredLoginMethod,
                    (state, loginType) => new ValueTuple<EStreamingServiceState, EPreferredLoginMethod>(state, loginType))
                .Where(s => s.Item1 != EStreamingServiceState.Busy)
                .Throttle(TimeSpan.FromMilliseconds(500d))
                .Timeout(TimeSpan.FromSeconds(HouseStreamingServicesLoginManager.kTimeoutSeconds))
                .FirstAsync();
        }

        #region Streaming Service Constructors
        /// <summary>
        /// Each Init method builds one service bound to a single room by wrapping that room in a
        /// one-value observable. Tidal, Qobuz and Calm Radio also get a localisation factory built
        /// from the text provider.
        /// </summary>
        IOwnedStreamingService InitTidal(CyreTro.Os.App.IStandardRoom standardRoom)
        {
            return StreamingServiceTidal.Create(
                this.log,
                this.thread,
                null, // IMediaEndpointPlaylistManager
                this.oAuthFactory,
                this.httpClientFactory,
                false,
                (locale) => TidalLocalisationFactory.Create(locale, this.textProvider),
                Observable.Return(standardRoom),
                this.textProvider,
                false);
        }

        IOwnedStreamingService InitQobuz(CyreTro.Os.App.IStandardRoom standardRoom)
        {
            return StreamingServiceQobuz.Create(
                this.log,
                this.thread,
                null, // IMediaEndpointPlaylistManager
                this.oAuthFactory,
                this.httpClientFactory,
                false,
                (locale) => QobuzLocalisationFactory.Create(locale, this.textProvider),
                Observable.Return(standardRoom),
                this.textProvider);
        }

        IOwnedStreamingService InitCalmRadio(CyreTro.Os.App.IStandardRoom standardRoom)
        {
            return StreamingServiceCalmRadio.Create(
                this.log,
                this.thread,
                this.oAuthFactory,
                this.httpClientFactory,
                false,
                (locale) => CalmRadioLocalisationFactory.Create(locale, this.textProvider),
                Observable.Return(standardRoom),
                this.textProvider);
        }

        /// <summary>
        /// TuneIn receives two callbacks that write the radio preset name on this room: the first
        /// with login set to true, the second with false.
        /// </summary>
        IOwnedStreamingService InitTuneIn(CyreTro.Os.App.IStandardRoom standardRoom)
        {
            return StreamingServiceTuneIn.Create(
                this.log,
                this.thread,
                this.oAuthFactory,
                this.httpClientFactory,
                false,
                (x) => this.SetRadioPresetName(standardRoom, true, x),
                (x) => this.SetRadioPresetName(standardRoom, false, x),
                Observable.Return(standardRoom),
                this.textProvider);
        }

        /// <summary>
        /// Deezer is built on the Airable API client and gets a callback that does nothing.
        /// </summary>
        IOwnedStreamingService InitDeezer(CyreTro.Os.App.IStandardRoom standardRoom)
        {
            return StreamingServiceDeezer.Create(
                this.log,
                this.thread,
                this.airableApiV2,
                null, // IMediaEndpointPlaylistManager
                false,
                _ =>
                {
                },
                Observable.Return(standardRoom),
                this.textProvider);
        }

        /// <summary>
        /// Airable radio uses the radio API factory rather than the HTTP client factory.
        /// </summary>
        IOwnedStreamingService InitAirableRadio(CyreTro.Os.App.IStandardRoom standardRoom)
        {
            return StreamingServiceAirableRadio.Create(
                this.log,
                this.thread,
                this.airableRadioApiFactory,
                null, // IMediaEndpointPlaylistManager
                false,
                Observable.Return(standardRoom),
                this.textProvider);
        }

        Task SetRadioPresetName(
            IStandardRoom room,
            bool login,
            string username)
        {
            // A null room yields a completed task, so the TuneIn callbacks do not fail when the
            // room is missing.
            if (room == null)
            {
                return Task.CompletedTask;
            }

            return StreamingServiceTuneIn.SetRadioPresetNameOn(room, login, username);
        }

        #endregion

        /// <summary>
        /// Starts a service construction for every cached room. It returns the per-room tasks
        /// together with the lists that collect cancellation registrations and built services,
        /// which the caller must dispose once the tasks finish.
        /// </summary>
        ValueTuple<IEnumerable<Task<T>>, IEnumerable<IDisposable>, IEnumerable<IDisposable>> ConstructServiceForEachRoom<T>(
            string serviceId,
            CancellationToken cancellationToken,
            T defaultResult,
            Func<IStreamingService, ValueTuple<EStreamingServiceState, EPreferredLoginMethod>, Task<T>> serviceCallback)
        {
            var constructedServices = new List<IDisposable>(8);
            var cancellationWatchers = new List<IDisposable>(8);
            // This line only asserts. An unknown id then throws KeyNotFoundException from the
            // indexer before any room is touched.
            Do.Assert(this.serviceConstructors.ContainsKey(serviceId));
            ServiceCtr serviceConstructor = this.serviceConstructors[serviceId];

            // ToList runs the selector once per room right away, so each room gets exactly one
            // service and one registration before the caller awaits. A lazy sequence would build
            // again on every enumeration.
            return new ValueTuple<IEnumerable<Task<T>>, IEnumerable<IDisposable>, IEnumerable<IDisposable>>(
                this.roomCache.Values.Select(room =>
                {
                    return this.ConstructServiceSafely(room, serviceConstructor, cancellationToken, cancellationWatchers, constructedServices).ContinueWith(
                        async (serviceTask) =>
                        {
                            // A failed construction rethrows its innermost exception, and a null
                            // service is turned into an error. Either way the room's task faults
                            // instead of calling back with null.
                            if (serviceTask.IsFaulted)
                            {
                                throw serviceTask.Exception.GetBaseException();
                            }

                            if (serviceTask.Result == null)
                            {
                                throw new Exception("Null service constructed when trying to login.");
                            }

                            // NotOnCanceled and the token below make this room's task cancelled
                            // when construction was cancelled or the token fired first.
                            // TaskScheduler.Default runs the continuation on the thread pool.
                            return await this.ApplyToServiceInstance(serviceTask.Result, cancellationToken, defaultResult, serviceCallback).ConfigureAwait(false);
                        },
                        cancellationToken,
                        TaskContinuationOptions.NotOnCanceled,
                        TaskScheduler.Default).Unwrap();
                }).ToList(),
                cancellationWatchers,
                constructedServices);
        }

        /// <summary>
        /// Builds the service on the watchable thread and reports it through a completion source
        /// that the token can cancel at any time.
        /// </summary>
        Task<IStreamingService> ConstructServiceSafely(
            IStandardRoom room,
            ServiceCtr serviceConstructor,
            CancellationToken cancellationToken,
            List<IDisposable> cancellationWatchers,
            List<IDisposable> constructedServices)
        {
            var serviceCompletionSource = new TaskCompletionSource<IStreamingService>();
            // TrySetCanceled is used because the source may already hold a result or an error when
            // cancellation arrives.
            CancellationTokenRegistration cancellationRegistration = cancellationToken.Register(() =>
            {
                serviceCompletionSource.TrySetCanceled();
            });

            // The registration is recorded at once, on the calling thread, so cleanup can
            // unregister it even if construction never runs.
            cancellationWatchers.Add(cancellationRegistration);

            this.thread.Schedule(() =>
            {
                try
                {
                    // If cancellation came before the thread reached this item, nothing is built,
                    // because the registration has already set the source cancelled.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        var service = serviceConstructor(room);

                        // The service is recorded before its result is published, so it is
                        // disposed in cleanup even if the caller has already moved on.
                        constructedServices.Add(service);

                        // The result is published from a second scheduled item rather than the one
                        // that built the service, and only if no cancellation happened in between.
                        this.thread.Schedule(() =>
                        {
                            if (!cancellationToken.IsCancellationRequested)
                            {
                                serviceCompletionSource.SetResult(service);
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    // Constructor errors are stored as their innermost exception, so callers see
                    // the original error.
                    Exception rootException = e.GetBaseException();
                    serviceCompletionSource.SetException(rootException);
                }
            });


            return serviceCompletionSource.Task;
        }

        #region IDisposable
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling the shared source stops every operation still waiting on it. Reading
                // Token after disposal throws ObjectDisposedException, so operations started
                // afterwards fail at once.
                this.tokenSource.Cancel();
                this.tokenSource.Dispose();
            }
        }
        #endregion
    }
}
