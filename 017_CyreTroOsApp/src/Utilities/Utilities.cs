/*
 * Small helpers used across the app: a string hash, RSA helpers that split a value into key-sized
 * blocks, timers and Json.NET converters. SafeTimer wraps a one-shot Timer in a lock and a
 * generation count so that stale firings are dropped. Poller builds on SafeTimer and rearms it
 * after each run of its task ends. RepeatTimer starts and stops a periodic Timer from an
 * observable flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CyreTro.Os.App
{
    /// <summary>The MD5 of a string's UTF-8 bytes; ToString gives it as lower-case hex.</summary>
    public class Hash
    {
        private readonly byte[] iValue;

        private Hash(byte[] aValue)
        {
            iValue = aValue;
        }

        public static Hash Create(string aValue)
        {
            return new Hash(MD5.HashData(Encoding.UTF8.GetBytes(aValue)));
        }

        public override string ToString()
        {
            // Convert.ToHexString gives upper-case hex, so it is lowered; an MD5 always gives 32
            // characters.
            return Convert.ToHexString(iValue).ToLowerInvariant();
        }
    }

    /// <summary>An RSA key pair: the public key as DER SubjectPublicKeyInfo, the private key as DER PKCS#8.</summary>
    public interface IKeyPair
    {
        byte[] PublicKey { get; }
        byte[] PrivateKey { get; }
    }

    public static class EncryptionHelpers
    {
        private const string kCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>aLength characters drawn from letters and digits.</summary>
        public static string GenerateRandomString(int aLength, Random aRandom)
        {
            var chars = new char[aLength];
            for (int i = 0; i < aLength; i++)
            {
                // Next(62) returns 0 to 61, so every index falls inside kCharacters; a length of 0
                // gives an empty string.
                chars[i] = kCharacters[aRandom.Next(kCharacters.Length)];
            }
            return new string(chars);
        }

        /// <summary>A value of any length, encrypted in as many RSA blocks as it takes (OAEP-SHA1 takes 42 bytes of each block).</summary>
        public static byte[] RsaEncryptString(byte[] aPublicKey, string aValue)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(aPublicKey, out _);
                var plain = Encoding.UTF8.GetBytes(aValue);
                // OAEP with SHA-1 takes 2×20+2 = 42 bytes of each block, so a 2048-bit key carries
                // 256 − 42 = 214 plain bytes per block.
                var chunk = rsa.KeySize / 8 - 42;
                // The block count is a rounded-up division, at least 1, so an empty value still
                // yields one block; 500 bytes in 214-byte chunks gives (500+213)/214 = 3 blocks of
                // 256 encrypted bytes, 768 in all.
                return Enumerable.Range(0, Math.Max(1, (plain.Length + chunk - 1) / chunk))
                    .SelectMany(i => rsa.Encrypt(plain.Skip(i * chunk).Take(chunk).ToArray(), RSAEncryptionPadding.OaepSHA1)).ToArray();
            }
        }

        public static string RsaDecryptBytes(byte[] aPrivateKey, byte[] aEncrypted)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportPkcs8PrivateKey(aPrivateKey, out _);
                // Each encrypted block is KeySize/8 bytes, so the input is split at that size; the
                // decrypted pieces are joined before UTF-8 decoding, so a character split across
                // blocks comes out whole.
                return Encoding.UTF8.GetString(aEncrypted.Chunk(rsa.KeySize / 8).SelectMany(b => rsa.Decrypt(b, RSAEncryptionPadding.OaepSHA1)).ToArray());
            }
        }
    }

    /// <summary>
    /// A one-shot timer: FireIn (re)arms it, Cancel disarms it. The action never runs after Cancel
    /// or Dispose, nor for an arming that a later FireIn replaced.
    /// </summary>
    public class SafeTimer : IDisposable
    {
        private readonly Action iAction;
        private readonly object iLock = new object();
        private Timer iArmed;
        /// <summary>
        /// Bumped by every FireIn and Cancel; each Timer callback carries the generation it was
        /// armed with and runs the action only if it still matches.
        /// </summary>
        private int iGeneration;
        private bool iDisposed;

        public SafeTimer(Action aAction)
        {
            iAction = aAction;
        }

        public void FireIn(uint aMilliseconds)
        {
            FireIn(TimeSpan.FromMilliseconds(aMilliseconds));
        }

        public void FireIn(TimeSpan aDelay)
        {
            lock (iLock)
            {
                if (iDisposed)
                {
                    return;
                }
                int generation = ++iGeneration;
                // A callback of the replaced Timer that is already running is turned away by the
                // generation check.
                iArmed?.Dispose();
                // A negative delay is clamped to zero, and the infinite period makes the Timer
                // fire once.
                iArmed = new Timer(_ => Fire(generation), null, aDelay < TimeSpan.Zero ? TimeSpan.Zero : aDelay, Timeout.InfiniteTimeSpan);
            }
        }

        public void Cancel()
        {
            lock (iLock)
            {
                // Bumping the generation also turns away a callback that has already left its
                // Timer but is waiting on the lock.
                iGeneration++;
                iArmed?.Dispose();
                iArmed = null;
            }
        }

        private void Fire(int aGeneration)
        {
            lock (iLock)
            {
                if (iDisposed || aGeneration != iGeneration)
                {
                    return;
                }
                iArmed?.Dispose();
                iArmed = null;
            }
            // Runs outside the lock, so a long action does not hold up FireIn, Cancel or Dispose
            // on other threads.
            iAction();
        }

        public void Dispose()
        {
            lock (iLock)
            {
                // From here on FireIn does nothing, and a pending callback returns at its
                // iDisposed check.
                iDisposed = true;
                iArmed?.Dispose();
                iArmed = null;
            }
        }
    }

    /// <summary>A SafeTimer whose action runs on the watchable thread.</summary>
    public class WatchableTimer : SafeTimer
    {
        /// <summary>
        /// The timer thread only schedules aAction; the action itself runs later on aThread.
        /// </summary>
        public WatchableTimer(IWatchableThread aThread, Action aAction)
            : base(() => aThread.Schedule(aAction))
        {
        }
    }

    /// <summary>
    /// Runs the action every interval while the last value from aEnabled is true; with
    /// aFireImmediately it also runs at once each time aEnabled turns true.
    /// </summary>
    public class RepeatTimer : IDisposable
    {
        private readonly Timer iTimer;
        private readonly IDisposable iSubscription;
        private readonly object iLock = new object();
        private bool iDisposed;

        public RepeatTimer(IObservable<bool> aEnabled, TimeSpan aInterval, Action aAction, bool aFireImmediately)
        {
            // Built with no due time, so it stays idle until aEnabled reports a value.
            iTimer = new Timer(_ => aAction());
            iSubscription = aEnabled.Subscribe(enabled =>
            {
                lock (iLock)
                {
                    if (!iDisposed)
                    {
                        // True starts it, due at once with aFireImmediately or otherwise after one
                        // interval, then repeating every interval; false stops it. For example, a
                        // 5 s interval with immediate firing runs at 0, 5 and 10 s.
                        iTimer.Change(enabled ? (aFireImmediately ? TimeSpan.Zero : aInterval) : Timeout.InfiniteTimeSpan, enabled ? aInterval : Timeout.InfiniteTimeSpan);
                    }
                }
            });
        }

        public void Dispose()
        {
            // Unsubscribing first stops new values arriving; the iDisposed flag under the lock
            // covers a callback already in progress.
            iSubscription.Dispose();
            lock (iLock)
            {
                iDisposed = true;
                iTimer.Dispose();
            }
        }
    }

    public interface IPoller : IDisposable
    {
        void Check();
        void Start();
        void Stop();
    }

    /// <summary>
    /// Runs the task now on Start and again each interval after the previous run ends, until Stop;
    /// Check runs it at once. Stop cancels the running task's token.
    /// </summary>
    public class Poller : IPoller
    {
        private readonly TimeSpan iInterval;
        private readonly SafeTimer iTimer;
        private readonly Func<CancellationToken, Task> iTask;
        private readonly object iLock = new object();
        /// <summary>
        /// Belongs to the latest run; cancelling it signals that run's task and keeps its
        /// continuation from rearming.
        /// </summary>
        private CancellationTokenSource iCancellation;
        /// <summary>
        /// Only gates rearming: Check runs the task whether or not the poller was started.
        /// </summary>
        private bool iRunning;

        public Poller(TimeSpan aInterval, Func<Action, SafeTimer> createTimer, Func<CancellationToken, Task> task)
        {
            iInterval = aInterval;
            iTask = task;
            iTimer = createTimer(Poll);
        }

        public void Start()
        {
            lock (iLock)
            {
                if (iRunning)
                {
                    return;
                }
                iRunning = true;
            }
            Poll();
        }

        public void Check()
        {
            Poll();
        }

        public void Stop()
        {
            lock (iLock)
            {
                iRunning = false;
                iTimer.Cancel();
                iCancellation?.Cancel();
                iCancellation = null;
            }
        }

        private void Poll()
        {
            CancellationToken token;
            lock (iLock)
            {
                // Each run cancels the pending timer and the previous run's token first, so when
                // Check overlaps a run, only the newest run can rearm.
                iTimer.Cancel();
                iCancellation?.Cancel();
                iCancellation = new CancellationTokenSource();
                token = iCancellation.Token;
            }
            Task task;
            try
            {
                // A null task counts as finished and a synchronous throw as a faulted task, so the
                // continuation can still rearm.
                task = iTask(token) ?? Task.CompletedTask;
            }
            catch (Exception e)
            {
                task = Task.FromException(e);
            }
            task.ContinueWith(t =>
            {
                lock (iLock)
                {
                    if (iRunning && !token.IsCancellationRequested)
                    {
                        // The interval counts from the end of the task; a 3 s task with a 10 s
                        // interval starts again 13 s after the previous start.
                        iTimer.FireIn(iInterval);
                    }
                }
            }, TaskScheduler.Default);
        }

        public void Dispose()
        {
            Stop();
            // Stop cancels the pending timer and the running token before the timer itself is
            // disposed.
            iTimer.Dispose();
        }
    }

    /// <summary>Something a test harness can drive by a command path.</summary>
    public interface IMockable
    {
        void Execute(IEnumerable<string> aValue);
    }

    public interface IWriteableSettings : ISettings
    {
        void Set(string aKey, string aValue);
    }

    /// <summary>Reads an interface-typed member as the concrete type T.</summary>
    public class ConcreteTypeJsonConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The value is read as T whatever the declared type, so T must be assignable to the
            // member the converter is attached to.
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }

    /// <summary>Reads an integer, giving 0 for a negative one.</summary>
    public class NotNegativeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null gives the type's default: 0 for int, null for int?.
                return Activator.CreateInstance(objectType);
            }
            var value = Convert.ToInt64(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
            // The value is widened to long, clamped at 0 and converted back to the member's type,
            // unwrapping a nullable; for example, -5 read into a uint gives 0 and 7 gives 7.
            return Convert.ChangeType(Math.Max(0L, value), Nullable.GetUnderlyingType(objectType) ?? objectType, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
