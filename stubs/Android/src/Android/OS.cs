// Stand-in of Android.OS: build info, bundles and the main-thread queue (Looper/Handler) that runs posted work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        Q = 29,
        S = 31,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed here; Android reports the device's own release and API level.
            /// </summary>
            public static string Release => "14";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> iValues = new Dictionary<string, object>();
        public bool ContainsKey(string key) => iValues.ContainsKey(key);
        public void PutInt(string key, int value) => iValues[key] = value;
        public void PutString(string key, string value) => iValues[key] = value;
        public int GetInt(string key) => iValues.TryGetValue(key, out var v) && v is int i ? i : 0;
        public string GetString(string key) => iValues.TryGetValue(key, out var v) ? v as string : null;
    }

    // The queue of a thread: Loop runs posted work in order on the thread that called it, until Quit.
    public sealed class Looper
    {
        private static readonly ThreadLocal<Looper> sCurrent = new ThreadLocal<Looper>();
        private readonly BlockingCollection<Action> iQueue = new BlockingCollection<Action>();

        private Looper() { Thread = Thread.CurrentThread; }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; private set; }

        public static Looper MyLooper() => sCurrent.Value;

        /// <summary>
        /// A second call keeps the existing Looper here; Android throws, allowing one Looper per
        /// thread.
        /// </summary>
        public static void Prepare() => sCurrent.Value ??= new Looper();

        public static void PrepareMainLooper()
        {
            Prepare();
            MainLooper = sCurrent.Value;
        }

        public static void Loop()
        {
            var looper = MyLooper() ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
            foreach (var action in looper.iQueue.GetConsumingEnumerable())
            {
                action();
            }
        }

        /// <summary>
        /// Queued work still runs before Loop returns here; Android's Quit drops pending messages.
        /// </summary>
        public void Quit() => iQueue.CompleteAdding();

        internal bool Enqueue(Action aAction)
        {
            if (iQueue.IsAddingCompleted) return false;
            iQueue.Add(aAction);
            return true;
        }
    }

    // Work for the main thread: queued on the main looper, or run at once when no main looper has been prepared.
    internal static class MainThread
    {
        public static void Post(Action aAction)
        {
            if (Looper.MainLooper == null) aAction();
            else Looper.MainLooper.Enqueue(aAction);
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper iLooper;

        public Handler(Looper looper) { iLooper = looper; }

        public bool Post(Action action) => iLooper.Enqueue(action);
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(System.IO.Stream aStream) { FileDescriptor = new Java.IO.FileDescriptor(aStream); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        protected override void Dispose(bool disposing) => FileDescriptor.Stream.Dispose();
    }
}
