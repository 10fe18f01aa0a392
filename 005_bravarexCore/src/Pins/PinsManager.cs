/*
 * Keeps one pins controller per room and routes every pin action for a room to that room's
 * controller. Rooms arrive and leave through the ordered watcher callbacks, which fill the
 * lock-guarded `controllers` map and publish the set of room ids. The store subscription follows
 * the current room so `UpdateCurrentRoomPinsState` can refresh the current-room state stream. Each
 * pin action looks up the controller, dispatches analytics actions to the store, then runs the
 * controller task and shows a success or failure notification from its continuation. `Subscribe`
 * must run before rooms are added, and `Dispose` stops dispatching and tears down the watcher and
 * the controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Airable;
using Core.Common.Notifications;
using bravarex.Core.Common;
using bravarex.Core.Support;
using bravarex.Core.Support.Analytics;
using bravarex.Core.ValueConverters.MediaMetadata;
using Microsoft.Maui.ApplicationModel;
using MvvmCross;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using Redux;
using IWatchableOrdered = CyreTro.Os.App.IWatchableOrdered<CyreTro.Os.App.IStandardRoom>;

namespace bravarex.Core.Pins;

internal partial class PinsManager : IPinsManager, IOrderedWatcher<IStandardRoom>, IDisposable
{
    /// <summary>
    /// Analytics keys and values used by the `TrackEvent` actions dispatched under the "Pins"
    /// category.
    /// </summary>
    private const string kPinsSetModeStatKey = "SetPinMode";
    private const string kPinsActionStatKey = "PinsEditAction";
    /// <summary>
    /// Formatted with the pin mode, so a mode of "Account" gives the key "Account~SetPinType".
    /// </summary>
    private const string kPinsSetTypeStatKeyFormat = "{0}~SetPinType";
    private const string kPinsActionSwap = "Swap";
    private const string kPinsActionDelete = "Delete";
    private const string kPinsActionToggleShuffle = "ToggleShuffle";
    private const string kPlayModeStatKey = "PlayMode";
    private const string kPlayTypeStatKeyFormat = "{0}~PlayType";
    /// <summary>
    /// Starting capacity of the `controllers` dictionary; it still grows past this as more rooms
    /// are added.
    /// </summary>
    private const int kInitialWatcherCapacity = 4;
    /// <summary>
    /// Pin types whose media can have shuffle toggled; `CanShuffleInternal` matches a pin's Type
    /// tag against this set.
    /// </summary>
    private static readonly HashSet<EPinType> kShufflablePinTypes = new HashSet<EPinType>
    {
        EPinType.Preset,
        EPinType.Radio,
        EPinType.Album,
        EPinType.Playlist,
        EPinType.Track,
    };

    private readonly ILog log;
    /// <summary>
    /// Guards `controllers` and `availableControllerList`, which are read by lookups and replaced
    /// by room add and remove.
    /// </summary>
    private readonly object lockObj;
    private readonly ITagManager tagManager;
    private readonly IWatchableThread thread;
    private readonly ILocalisedTextProvider textProvider;
    private readonly IStandardRoomCache standardRoomCache;
    private readonly INotificationManager notificationManager;
    private readonly CancellationTokenSource managerTokenSource;
    /// <summary>
    /// Room id to that room's controller; filled by `OrderedAdd`, emptied by `OrderedRemove` and
    /// `Dispose`.
    /// </summary>
    private readonly Dictionary<string, IPinsController> controllers;
    /// <summary>
    /// Starts at `WaitingForRoom` so late subscribers always get a value before any room is known.
    /// </summary>
    private readonly BehaviorSubject<PinsState> observableCurrentRoomPinsState;
    private readonly Func<IStandardRoom, IPinsController> pinsControllerFactory;
    /// <summary>
    /// Replays the latest set of room ids that have a controller; each update is a new set, never a
    /// mutation of one already published.
    /// </summary>
    private readonly BehaviorSubject<IEnumerable<string>> observableControllerList;

    /// <summary>
    /// Set first in `Dispose` so `Dispatch` drops any analytics action raised afterwards, including
    /// from pending continuations.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// Last current-room id seen from the store, compared in `OnCurrentRoomChanged`.
    /// </summary>
    private string currentRoomId;
    private IStore<AppState> store;
    private IDisposable currentRoomWatcher;
    private IDisposable currentRoomStateWatcher;
    private IWatchableOrdered roomList;
    private IEnumerable<string> availableControllerList;


    public PinsManager(
        IWatchableThread thread,
        ILocalisedTextProvider textProvider,
        INotificationManager notificationManager,
        ILog log,
        Func<IStandardRoom, IPinsController> pinsControllerFactory = null)
    {
        this.log = log;
        this.thread = thread;
        this.textProvider = textProvider;
        this.notificationManager = notificationManager;
        // A factory can be supplied to replace the default `CreatePinsController`; with null, each
        // room gets a `PinsController` sharing this manager's tag manager.
        this.pinsControllerFactory = pinsControllerFactory ?? CreatePinsController;
        tagManager = new TagManager();
        managerTokenSource = new CancellationTokenSource();

        disposed = false;
        lockObj = new object();
        controllers = new Dictionary<string, IPinsController>(kInitialWatcherCapacity);
        availableControllerList = Array.Empty<string>();
        observableControllerList = new BehaviorSubject<IEnumerable<string>>(availableControllerList);
        observableCurrentRoomPinsState = new BehaviorSubject<PinsState>(PinsState.WaitingForRoom());
    }

    public void Subscribe(IStore<AppState> constructedStore = null)
    {
        // Without a store argument, the store is resolved from the MvvmCross container.
        // `OrderedAdd` asserts it is set, so this call has to come before any room is added.
        store = constructedStore ?? Mvx.IoCProvider.Resolve<IStore<AppState>>();
        // `DistinctUntilChanged` passes on only changes of the current room id, so repeated store
        // updates with the same room do not reach `OnCurrentRoomChanged`.
        currentRoomWatcher = store.Select(state => state.House.CurrentRoom)
                                        .DistinctUntilChanged()
                                        .Subscribe(OnCurrentRoomChanged);
    }

    public void WatchHouse(IWatchableOrdered roomList)
    {
        this.roomList = roomList;

        // The thread check runs before registering, so the watcher callbacks on this manager are
        // set up from the thread it is bound to.
        thread.Assert();
        this.roomList.AddWatcher(this);
    }

    public IObservable<IEnumerable<string>> AvailableControllers =>
        observableControllerList;

    public IObservable<PinsState> CurrentRoomPinsState =>
        observableCurrentRoomPinsState;

    /// <summary>
    /// Returns the room controller's own state stream. For an unknown room it returns a single
    /// `WaitingForRoom` value and completes, so a caller is not updated if that room is added
    /// later.
    /// </summary>
    public IObservable<PinsState> GetStateFor(string roomId)
    {
        var pinsController = GetPinsControllerForRoom(roomId);
        if (pinsController != null) {
            return pinsController.State;
        }

        return Observable.Return(PinsState.WaitingForRoom());
    }

    /// <summary>
    /// An unknown room reports false, as do the other `Can...` queries below.
    /// </summary>
    public bool DeviceSupportsPins(string roomId) =>
        GetPinsControllerForRoom(roomId)?.SupportsPins ?? false;

    public void OrderedAdd(IStandardRoom room, uint index)
    {
        Do.Assert(store != null, "Can't operate without the store.");
        // The controller is built outside the lock, so a slow factory does not hold up lookups on
        // other threads.
        var pinsController = pinsControllerFactory(room);

        lock (lockObj) {
            // `Dictionary.Add` throws if the same room id is added twice without a remove in
            // between.
            controllers.Add(room.Id, pinsController);
            // Copies the published set and adds the id, e.g. {"a"} plus room "b" publishes a new
            // {"a","b"} and leaves the earlier set unchanged for anyone holding it.
            var current = new HashSet<string>(availableControllerList) { room.Id };
            availableControllerList = current;
            observableControllerList.OnNext(availableControllerList);

            // Runs under the lock after the map changes, so the current-room state reflects the
            // room just added.
            UpdateCurrentRoomPinsState();
        }
    }

    public void OrderedRemove(IStandardRoom room, uint index)
    {
        lock (lockObj) {
            // A room with no controller is ignored, so a remove without a matching add changes
            // nothing.
            if (controllers.TryGetValue(room.Id, out var pinsController)) {
                controllers.Remove(room.Id);
                var current = new HashSet<string>(availableControllerList);

                current.Remove(room.Id);
                availableControllerList = current;
                observableControllerList.OnNext(availableControllerList);
                // The id is taken out of the map and the published set before the controller is
                // disposed, so a lookup under the lock cannot return a disposed controller.
                UpdateCurrentRoomPinsState();

                pinsController.Dispose();
            }
        }
    }

    /// <summary>
    /// Move, open, close and initialised carry nothing this manager uses; only add and remove
    /// change the controllers.
    /// </summary>
    public void OrderedMove(IStandardRoom room, uint from, uint to) { }
    public void OrderedOpen() { }
    public void OrderedClose() { }
    public void OrderedInitialised() { }
    /// <summary>
    /// Looks up the room's controller, asks it to play the pin at `index`, and turns the result
    /// into a notice. A missing controller, a faulted task and the three named failure results each
    /// show "Pin.Invoke.Error".
    /// </summary>
    public void InvokePinIndex(string roomId, uint index) {
        var methodLogger = log.With(nameof(PinsManager), nameof(InvokePinIndex));
        methodLogger.Write($"Attempting to invoke index: {index} on: {roomId}");
        var pinsController = GetPinsControllerForRoom(roomId);
        if (pinsController == null) {
            methodLogger.Write($"No controller available for: {roomId}. No pin will be invoked");
            ShowFailureNotification("Pin.Invoke.Error");
            return;
        }

        // The tracking callback goes to the controller rather than being called here, so only the
        // controller decides whether and with which pin a play event is recorded; the pin it plays
        // is kept for the notice.
        IMediaPreset played = null;
        // `NotOnCanceled` skips the continuation if the invoke task is canceled, and the manager
        // token stops it if that token is canceled before it starts. `ExecuteSynchronously` runs
        // it on the thread that completed the task.
        pinsController.InvokePinAtIndex(index, pin => { played = pin; TrackPinPlayEvent(pin); }).ContinueWith(t =>
        {
            if (t.IsFaulted) {
                methodLogger.Write($"Failed to invoke pin at index: {index} on: {roomId}", t.Exception.GetBaseException());
                ShowFailureNotification("Pin.Invoke.Error");
                return;
            }

            var success = false;
            switch (t.Result) {
                case EPinInvokeResult.PinNotSet:
                    methodLogger.Write($"Failed to invoke pin at index: {index} on: {roomId} - pin is not set.");
                    break;
                case EPinInvokeResult.IndexTooLarge:
                    methodLogger.Write($"FAiled to invoke pin at index: {index} on: {roomId} - index was too large.");
                    break;
                case EPinInvokeResult.PinsUnavailable:
                    methodLogger.Write($"Failed to invoke pin at index: {index} on: {roomId} - pins are unavailable.");
                    break;
                // Any result other than the three failures counts as success, so new result values
                // are treated as played.
                default:
                    success = true;
                    break;
            }

            if (success) {
                // `played` holds whatever pin the controller passed to the callback, so the notice
                // names that pin rather than the requested index.
                ShowNotificationText(GetInvokeSuccessText(played), ENotificationPriority.Info);
            } else {
                ShowFailureNotification("Pin.Invoke.Error");
            }
        },
        managerTokenSource.Token,
        TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
        TaskScheduler.Default);
    }

    /// <summary>
    /// Plays a given preset directly. The controller lookup only gates the call; playback goes
    /// through `pin.Play`, not the controller.
    /// </summary>
    public void InvokePin(string roomId, IMediaPreset pin)
    {
        var methodLogger = log.With(nameof(PinsManager), nameof(InvokePin));
        // A null pin shows the failure notice without logging or tracking.
        if (pin == null) {
            ShowFailureNotification("Pin.Invoke.Error");
            return;
        }

        var pinId = pin.CreateIdentifier().Id;
        methodLogger.Write("Attempting to play pin: " + pinId + " on " + roomId);
        var pinsController = GetPinsControllerForRoom(roomId);
        if (pinsController == null) {
            methodLogger.Write("No controller available for: " + roomId + ". No pin will be invoked");
            ShowFailureNotification("Pin.Invoke.Error");
            return;
        }

        // The play event is tracked before playback starts, so it is recorded even if `Play` later
        // faults.
        TrackPinPlayEvent(pin);
        pin.Play()
            .ContinueWith(t =>
            {
                if (t.IsFaulted) {
                    methodLogger.Write("Failed to invoke pin: " + pinId + " on " + roomId, t.Exception.GetBaseException());
                    ShowFailureNotification("Pin.Invoke.Error");
                    return;
                }

                ShowNotificationText(GetInvokeSuccessText(pin), ENotificationPriority.Info);
            },
            managerTokenSource.Token,
            TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    public bool CanPin(string roomId, IMediaMetadata metadata) =>
        GetPinsControllerForRoom(roomId)?.CanPin(metadata) ?? false;

    public bool CanPinToDevice(string roomId, IMediaMetadata metadata) =>
        GetPinsControllerForRoom(roomId)?.CanPinToDevice(metadata) ?? false;

    public bool CanPinToAccount(string roomId, IMediaMetadata metadata) =>
        GetPinsControllerForRoom(roomId)?.CanPinToAccount(metadata) ?? false;

    public bool CanShuffle(IMediaMetadata metadata) =>
        CanShuffleInternal(metadata, tagManager);

    /// <summary>
    /// Tracks one "ToggleShuffle" edit action, then asks the controller to change the shuffle flag
    /// of the pin at `index`. The result is shown with the same set-pin notices.
    /// </summary>
    public void ToggleShuffle(string roomId, uint index, IMediaMetadata pin, bool newShuffleValue) {
        var methodLogger = log.With(nameof(PinsManager), kPinsActionToggleShuffle);
        methodLogger.Write($"Attempting to set the shuffle value of: {newShuffleValue}, pin: {index} on: {roomId}");

        var pinsController = GetPinsControllerForRoom(roomId);
        if (pinsController == null) {
            methodLogger.Write("No controller available for: " + roomId + ". New shuffle value will not be set.");
            ShowFailureNotification("Pin.Set.Failure");
            return;
        }

        var trackEvent = new Dictionary<string, string> { { kPinsActionStatKey, kPinsActionToggleShuffle } };
        Dispatch(new TrackEvent("Pins", trackEvent));

        pinsController.ToggleShuffle(index, pin, newShuffleValue)
            .ContinueWith(t =>
            {
                if (t.IsFaulted) {
                    methodLogger.Write($"Failed to change shuffle of pin: {index} on room: {roomId}", t.Exception.GetBaseException());
                    ShowFailureNotification("Pin.Set.Failure");
                    return;
                }

                ShowSuccessNotification("Pin.Set.Success");
            },
            managerTokenSource.Token,
            TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    public void SetPin(string roomId, uint index, IMediaMetadata metadata, bool shuffle) {
        var methodLogger = log.With(nameof(PinsManager), nameof(SetPin));
        methodLogger.Write($"Attempting to set pin at index: {index} on room: {roomId}");
        var pinsController = GetPinsControllerForRoom(roomId);
        if (pinsController == null) {
            methodLogger.Write("No controller available for: " + roomId + ". Pin will not be set");
            ShowFailureNotification("Pin.Set.Failure");
            return;
        }

        // Mode and type come from the metadata's pin tags and can be null when a tag is missing.
        // For example, mode "Device" and type "Album" dispatch {SetPinMode: Device,
        // Device~SetPinType: Album}.
        var (mode, type) = GetPinModeAndType(metadata, tagManager);
        var trackEvent = new Dictionary<string, string>
        {
            { kPinsSetModeStatKey, mode },
            { string.Format(kPinsSetTypeStatKeyFormat, mode), type }
        };
        Dispatch(new TrackEvent("Pins", trackEvent));

        pinsController.SetPin(index, metadata, shuffle)
            .ContinueWith(t =>
            {
                if (t.IsFaulted) {
                    methodLogger.Write($"Failed to set pin at: {index} on:{roomId}", t.Exception.GetBaseException());
                    ShowFailureNotification("Pin.Set.Failure");
                    return;
                }

                ShowSuccessNotification("Pin.Set.Success");
            },
            managerTokenSource.Token,
            TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    /// <summary>
    /// Each pin's identifier Id is parsed with `uint.Parse`, so ids must be plain unsigned integer
    /// text; any other text throws before the controller is called.
    /// </summary>
    public void DeletePins(string roomId, IEnumerable<IMediaPreset> pinsToDelete) {
        var methodLogger = log.With(nameof(PinsManager), nameof(DeletePins));
        methodLogger.Write($"Attempting to delete {pinsToDelete.Count()} pin(s) from: {roomId}");
        var pinsController = GetPinsControllerForRoom(roomId);
        if (pinsController == null) {
            methodLogger.Write("No controller available for: " + roomId + ". Pins will not be deleted");
            ShowFailureNotification("Pin.Delete.Failure");
            return;
        }

        var trackEvent = new Dictionary<string, string> { { kPinsActionStatKey, kPinsActionDelete } };
        var pinIds = pinsToDelete
            .Where(p => p != null)
            .Select(p => uint.Parse(p.CreateIdentifier().Id))
            .ToArray();
        // One "Delete" action is dispatched per pin, e.g. three pins give three identical events.
        foreach (var unused in pinIds) {
            Dispatch(new TrackEvent("Pins", trackEvent));
        }

        pinsController.DeletePins(pinIds)
            .ContinueWith(t =>
            {
                if (t.IsFaulted) {
                    methodLogger.Write($"Failed to delete {pinIds.Length} pin(s) from {roomId}", t.Exception.GetBaseException());
                    ShowFailureNotification("Pin.Delete.Failure");
                    return;
                }

                ShowSuccessNotification("Pin.Delete.Success");
            },
            managerTokenSource.Token,
            TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    public bool CanSwap(string roomId, PinSwapPayload payload) =>
        GetPinsControllerForRoom(roomId)?.CanSwap(payload) ?? false;

    /// <summary>
    /// Asks the room's controller to swap the two pins named in the payload and reports the outcome
    /// with the swap notices.
    /// </summary>
    public void Swap(string roomId, PinSwapPayload payload) {
        var methodLogger = log.With(nameof(PinsManager), kPinsActionSwap);
        methodLogger.Write($"Attempting to swap: {payload.Pin1.Index} & {payload.Pin2.Index} on: {roomId}");
        var pinsController = GetPinsControllerForRoom(roomId);
        if (pinsController == null) {
            methodLogger.Write("No controller available for: " + roomId + ". Pins will not be swapped");
            ShowFailureNotification("Pin.Swap.Failure");
            return;
        }

        var trackEvent = new Dictionary<string, string>();
        trackEvent.Add(kPinsActionStatKey, kPinsActionSwap);

        pinsController.Swap(payload)
            .ContinueWith(t =>
             {
                 if (t.IsFaulted) {
                     methodLogger.Write("Failed to swap pins on: " + roomId, t.Exception.GetBaseException());
                     ShowFailureNotification("Pin.Swap.Failure");
                     return;
                 }

                 ShowSuccessNotification("Pin.Swap.Success");
             },
             managerTokenSource.Token,
             TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
             TaskScheduler.Default);
    }

    /// <summary>
    /// Default factory: each room's controller gets this manager's log and tag manager, plus a
    /// factory for the room-watcher object it uses.
    /// </summary>
    private IPinsController CreatePinsController(IStandardRoom room) =>
        new PinsController(log, room, tagManager, a => new StandardRoomWatcherPins(a, log));

    /// <summary>
    /// Returns null for an unknown room and logs the miss; every public pin action treats null as
    /// "show a failure notice and stop".
    /// </summary>
    private IPinsController GetPinsControllerForRoom(string roomId) {
         lock (lockObj) {
             if (controllers.TryGetValue(roomId, out var pinController)) {
                 return pinController;
             }

             var methodLogger = log.With(nameof(PinsManager), nameof(GetPinsControllerForRoom));
             methodLogger.Write("Requested controller for " + roomId + " was not found.");
             return null;
         }
     }

    /// <summary>
    /// Drops actions once disposed. Before that it needs `store`, which `Subscribe` sets.
    /// </summary>
    private void Dispatch(IAction action) {
        if (disposed) {
            return;
        }

        store.Dispatch(action);
    }

    private void ShowFailureNotification(string messageLocalisationKey) =>
        ShowNotification(messageLocalisationKey, ENotificationPriority.Error);

    public void ShowSuccessNotification(string messageLocalisationkey) =>
        ShowNotification(messageLocalisationkey, ENotificationPriority.Info);

    /// <summary>
    /// Resolves the localisation key through the text provider, passing a fallback argument, then
    /// builds and shows the notice.
    /// </summary>
    private void ShowNotification(string messageLocalisationKey, ENotificationPriority notificationPriority) =>
        ShowNotificationText(textProvider.Text(messageLocalisationKey, string.Empty), notificationPriority);

    private void ShowNotificationText(string text, ENotificationPriority notificationPriority) {
        // The builder gets a lazy accessor for the store rather than the store itself, so it reads
        // the current field value when it calls it.
        var notification =
            new NotificationBuilder(
                    this,
                    text,
                    () => store,
                    notificationPriority,
                    ENotificationOptions.None)
                .Build();
        notificationManager.ShowNotification(notification);
    }

    /// <summary>
    /// Nothing is tracked unless both the Mode and Type tags have values. A pin with mode "Account"
    /// and type "Radio" dispatches {PlayMode: Account, Account~PlayType: Radio}.
    /// </summary>
    private void TrackPinPlayEvent(IMediaMetadata pinToPlay) {
        var (mode, type) = GetPinModeAndType(pinToPlay, tagManager);
        if (string.IsNullOrEmpty(mode) || string.IsNullOrEmpty(type)) {
            return;
        }

        Dictionary<string, string> trackEvent = new()
        {
            { kPlayModeStatKey, mode },
            { string.Format(kPlayTypeStatKeyFormat, mode), type }
        };
        Dispatch(new TrackEvent("Pins", trackEvent));
    }

    /// <summary>
    /// Formats the pin's title into the localised template; with the fallback template, a title of
    /// Jazz gives: Pin invoked - "Jazz".
    /// </summary>
    private string GetInvokeSuccessText(IMediaPreset pin) {
        var converted = MediaMetadataTitleValueConverter.Convert(pin, null);
        return string.Format(textProvider.Text("Pin.Invoke.Success", "Pin invoked - \"{0}\""), converted);
    }

    private static readonly IReadOnlyDictionary<EPinsStatus, string> kInvokeIndexErrorMessageLookup = new Dictionary<EPinsStatus, string> {
        { EPinsStatus.Error, "Failed to read current pins from the system." },
        { EPinsStatus.Empty, "Current system has no pins set." },
        { EPinsStatus.Unsupported, "System doesn't support pins." },
    };

    /// <summary>
    /// Reads the pin Mode and Type tag values from the metadata. A null metadata or a missing tag
    /// leaves that part of the tuple null.
    /// </summary>
    internal static (string mode, string type) GetPinModeAndType(IMediaMetadata mediaMetadata, ITagManager tagManager) {
        string mode = null;
        string type = null;
        if (mediaMetadata != null) {
            mode = mediaMetadata[tagManager.Pins.Mode]?.Value;
            type = mediaMetadata[tagManager.Pins.Type]?.Value;
        }
        return (mode, type);
    }

    /// <summary>
    /// An unassigned pin is never shufflable, whatever its preset holds.
    /// </summary>
    public static bool CanPinBeShuffled(IPin pin, ITagManager tagManager) =>
        pin.IsAssigned && CanShuffleInternal(pin.MediaPreset, tagManager);

    /// <summary>
    /// Parses the Shuffle tag text with `bool.Parse`, which accepts "true" or "false" in any case.
    /// An unassigned pin reports false without reading the tag.
    /// </summary>
    public static bool IsPinShuffled(IPin pin, ITagManager tagManager) =>
        pin.IsAssigned && bool.Parse(pin.MediaPreset[tagManager.Pins.Shuffle].Value);

    public static bool CanShuffle(IMediaMetadata metadata, ITagManager tagManager) =>
        CanShuffleInternal(metadata, tagManager);

    /// <summary>
    /// The Type tag is parsed ignoring case, so "album" or "ALBUM" both match `EPinType.Album` and
    /// return true. Unparsable text or a type outside `kShufflablePinTypes` returns false.
    /// </summary>
    private static bool CanShuffleInternal(IMediaMetadata metadata, ITagManager tagManager) {
        if (metadata == null) {
            return false;
        }

        var typeString = metadata[tagManager.Pins.Type]?.Value;
        if (typeString == null) {
            return false;
        }

        var success = Enum.TryParse(typeString, true, out EPinType type);
        return success && kShufflablePinTypes.Contains(type);
    }

    /// <summary>
    /// The current room id is stored even when unchanged, and the pins state is refreshed only when
    /// it differs from the last seen id.
    /// </summary>
    private void OnCurrentRoomChanged(string roomId) {
        var roomChanged = currentRoomId != roomId;
        currentRoomId = roomId;

        if (!roomChanged) {
            return;
        }

        UpdateCurrentRoomPinsState();
    }

    #region Implementation of IDisposable
      public void Dispose() {
          Dispose(true);
          GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Only the explicit `Dispose` path does work; a finalizer call with false returns at once.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
          if (!disposing) {
              return;
          }

          disposed = true;
          // Publishes an empty room set so subscribers drop every controller id before teardown.
          observableControllerList.OnNext(Array.Empty<string>());
          // Removing the watcher and disposing each controller are handed to the watchable thread,
          // where the watcher was added. The map is cleared right after this call returns.
          thread.Execute(
              () =>
              {
                  roomList?.RemoveWatcher(this);
                  roomList = null;

                  foreach (var controller in controllers.Values) {
                      controller.Dispose();
                  }
              });
          controllers.Clear();

          // Disposes the token source that the pending continuations were scheduled with.
          managerTokenSource.Dispose();
      }
      #endregion Implementation of IDisposable
}
