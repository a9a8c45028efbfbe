// Stand-in for Android.OS of Mono.Android: the main looper and handlers, bundles, build facts and storage folders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Host;
using Java.Lang;

namespace Android.OS
{
    /// <summary>A message queue run by one thread; posted work runs in order of its due time.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static Looper current;

        readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        long seq;
        bool quit;

        Looper()
        {
            Thread = System.Threading.Thread.CurrentThread;
        }

        public static Looper MainLooper { get; internal set; }

        internal System.Threading.Thread Thread { get; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        /// <summary>Called with every exception that escapes posted work.</summary>
        internal Action<System.Exception> UncaughtException;

        public static Looper MyLooper() => current;

        public static void Prepare()
        {
            if (current != null)
                throw new RuntimeException("Only one Looper may be created per thread");
            current = new Looper();
        }

        public static void Loop()
        {
            var looper = current ?? throw new RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
            while (looper.Next() is Action action)
            {
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    if (looper.UncaughtException == null)
                        throw;
                    looper.UncaughtException(e);
                }
            }
        }

        public void Quit()
        {
            lock (queue)
            {
                quit = true;
                Monitor.PulseAll(queue);
            }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (queue)
            {
                var due = System.Environment.TickCount64 + Math.Max(0, delayMillis);
                var entry = (due, seq++, action);
                int i = queue.FindIndex(e => e.due > due);
                queue.Insert(i < 0 ? queue.Count : i, entry);
                Monitor.PulseAll(queue);
            }
        }

        internal void Remove(Action action)
        {
            lock (queue)
                queue.RemoveAll(e => e.action == action);
        }

        Action Next()
        {
            lock (queue)
            {
                while (!quit)
                {
                    if (queue.Count > 0)
                    {
                        var wait = queue[0].due - System.Environment.TickCount64;
                        if (wait <= 0)
                        {
                            var action = queue[0].action;
                            queue.RemoveAt(0);
                            return action;
                        }
                        Monitor.Wait(queue, TimeSpan.FromMilliseconds(wait));
                    }
                    else
                        Monitor.Wait(queue);
                }
                return null;
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Dictionary<IRunnable, Action> runnables = new Dictionary<IRunnable, Action>();

        public Handler() : this(Looper.MyLooper() ?? throw new RuntimeException("Can't create handler inside thread that has not called Looper.prepare()")) { }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool Post(IRunnable r) => PostDelayed(r, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(action, delayMillis);
            // This is always true here, even after the looper quit. Android returns false when the
            // looper is exiting.
            return true;
        }

        public bool PostDelayed(IRunnable r, long delayMillis)
        {
            Action action = () =>
            {
                lock (runnables)
                    runnables.Remove(r);
                r.Run();
            };
            // Only the latest post of a runnable is tracked, so RemoveCallbacks drops just that
            // one. Android's removeCallbacks drops every pending post of it.
            lock (runnables)
                runnables[r] = action;
            return PostDelayed(action, delayMillis);
        }

        public void RemoveCallbacks(IRunnable r)
        {
            lock (runnables)
                if (runnables.Remove(r, out var action))
                    Looper.Remove(action);
        }
    }

    /// <summary>Runs async continuations on the looper they were captured on.</summary>
    sealed class LooperSynchronizationContext : System.Threading.SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper)
        {
            this.looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), 0);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            System.Exception error = null;
            using var done = new ManualResetEventSlim();
            looper.Enqueue(() =>
            {
                try { d(state); }
                catch (System.Exception e) { error = e; }
                finally { done.Set(); }
            }, 0);
            done.Wait();
            if (error != null)
                throw new System.Reflection.TargetInvocationException(error);
        }

        public override System.Threading.SynchronizationContext CreateCopy() => this;
    }

    public interface IParcelable { }

    public interface IBinder { }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values;

        public Bundle()
        {
            values = new Dictionary<string, object>();
        }

        public Bundle(Bundle b)
        {
            values = new Dictionary<string, object>(b.values);
        }

        public int Size() => values.Count;
        public bool IsEmpty => values.Count == 0;
        /// <summary>
        /// This is a copy of the keys, so removing from it leaves the bundle unchanged. Android's
        /// key set is a live view of the bundle.
        /// </summary>
        public ICollection<string> KeySet() => values.Keys.ToList();
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();

        public void PutAll(Bundle bundle)
        {
            foreach (var kv in bundle.values)
                values[kv.Key] = kv.Value;
        }

        internal void Put(string key, object value) => values[key] = value;

        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

        T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public void PutString(string key, string value) => Put(key, value);
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public void PutInt(string key, int value) => Put(key, value);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public void PutLong(string key, long value) => Put(key, value);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public void PutBoolean(string key, bool value) => Put(key, value);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public void PutParcelable(string key, IParcelable value) => Put(key, value);
        public IParcelable GetParcelable(string key) => Get<IParcelable>(key, null);
    }

    public enum BuildVersionCodes
    {
        Base = 1,
        IceCreamSandwich = 14,
        JellyBean = 16,
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
    }

    /// <summary>The stand-in device: Android 10, the level of the framework resources the build links against.</summary>
    public class Build
    {
        public static string Manufacturer => "Generic";
        public static string Brand => "generic";
        public static string Model => "Android Stand-in";
        public static string Device => "standin";
        public static string Product => "standin";

        public class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    public class Environment
    {
        public const string MediaMounted = "mounted";

        public static string DirectoryPictures => "Pictures";
        public static string DirectoryDcim => "DCIM";
        public static string DirectoryDownloads => "Download";
        public static string DirectoryDocuments => "Documents";
        public static string DirectoryMovies => "Movies";
        public static string DirectoryMusic => "Music";

        /// <summary>
        /// Storage is always reported as mounted here. Android reports its actual state, such as
        /// removed or unmounted.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AndroidHost.StoragePath("storage/emulated/0"));

        public static Java.IO.File DataDirectory => new Java.IO.File(AndroidHost.StoragePath("data"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }
}
