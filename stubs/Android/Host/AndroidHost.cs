// The Android device stand-in's host: installs the app in a data folder of this machine, runs its main (UI) thread, launches the MainLauncher activity and drives its lifecycle as a device would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    /// <summary>
    /// Settings: ANDROID_DATA_DIR, the device's storage folder (default: android-device in the system temp folder);
    /// ANDROID_DENIED_PERMISSIONS, comma-separated permissions the user denies ("*" for all; default none).
    /// </summary>
    public sealed class AndroidHost : IDisposable
    {
        public sealed class StartedActivity
        {
            internal StartedActivity(Intent intent, int requestCode)
            {
                Intent = intent;
                RequestCode = requestCode;
            }

            public Intent Intent { get; }
            public int RequestCode { get; }
        }

        readonly Assembly app;
        readonly Thread thread;
        readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        readonly Dictionary<string, ISharedPreferences> preferences = new Dictionary<string, ISharedPreferences>();
        readonly List<string> toasts = new List<string>();
        readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        readonly List<Intent> broadcasts = new List<Intent>();
        readonly List<StartedActivity> started = new List<StartedActivity>();
        readonly List<StartedActivity> covering = new List<StartedActivity>();
        readonly List<Exception> errors = new List<Exception>();
        Looper looper;
        bool resumed, stopped;

        public static AndroidHost Current { get; private set; }

        public string DataDir { get; }
        public string PackageName { get; }
        internal string VersionName { get; }
        internal int VersionCode { get; }
        internal Resources Resources { get; }
        internal PackageManager PackageManager { get; } = new PackageManager();
        internal ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>The activity on the screen, or null once it has finished.</summary>
        public Activity Activity { get; private set; }

        public IReadOnlyList<string> Toasts { get { lock (toasts) return toasts.ToList(); } }
        public IReadOnlyList<AlertDialog> Dialogs { get { lock (dialogs) return dialogs.ToList(); } }
        public IReadOnlyList<Intent> Broadcasts { get { lock (broadcasts) return broadcasts.ToList(); } }
        public IReadOnlyList<StartedActivity> StartedActivities { get { lock (started) return started.ToList(); } }

        /// <summary>Whether an app holds the camera (a device shows it in the status bar).</summary>
        public bool CameraInUse { get; internal set; }

        // What the camera sees while it is open; the user puts the phone down when the app closes the camera.
        internal Graphics.Bitmap CameraScene { get; set; }

        /// <summary>Exceptions that escaped work on the main thread (on a device: the app's crash).</summary>
        public IReadOnlyList<Exception> Errors { get { lock (errors) return errors.ToList(); } }

        public IReadOnlyDictionary<int, Notification> Notifications
        {
            get
            {
                var manager = (NotificationManager)SystemService(Context.NotificationService);
                lock (manager.Active) return new Dictionary<int, Notification>(manager.Active);
            }
        }

        AndroidHost(Assembly app, string dataDir)
        {
            this.app = app;
            DataDir = Path.GetFullPath(dataDir ?? System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? DefaultDataDir);
            var manifest = app.GetManifestResourceNames().Contains("android/AndroidManifest.xml")
                ? XDocument.Load(app.GetManifestResourceStream("android/AndroidManifest.xml")).Root
                : new XElement("manifest");
            var android = AppResources.AndroidNs;
            PackageName = (string)manifest.Attribute("package") ?? app.GetName().Name.ToLowerInvariant();
            VersionName = (string)manifest.Attribute(android + "versionName") ?? "1.0";
            VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? 1;
            Resources = new Resources(new AppResources(app), new DisplayMetrics());

            // .NET's special folders as Xamarin.Android maps them: Personal is the files folder, LocalApplicationData files/.local/share.
            var files = AppFolder("files").Path;
            System.Environment.SetEnvironmentVariable("HOME", files);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppFolder(Path.Combine("files", ".local", "share")).Path);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppFolder(Path.Combine("files", ".config")).Path);
            HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new Network();

            using var ready = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                Looper.Prepare();
                looper = Looper.MyLooper();
                looper.UncaughtException = Crash;
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
                ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = "main" };
            thread.Start();
            ready.Wait();
            Looper.MainLooper = looper;
        }

        static string DefaultDataDir => Path.Combine(Path.GetTempPath(), "android-device");

        internal static string StoragePath(string relative) => Path.Combine(Current?.DataDir ?? DefaultDataDir, relative);

        /// <summary>Installs the app of the given assembly and launches its MainLauncher activity: OnCreate, OnStart, OnResume.</summary>
        public static AndroidHost Launch(Assembly app, Intent intent = null, string dataDir = null)
        {
            var types = app.GetTypes().Where(t => t.IsSubclassOf(typeof(Activity)) && (t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false)).ToList();
            if (types.Count != 1)
                throw new InvalidOperationException($"{app.GetName().Name} has {types.Count} activities marked MainLauncher");
            Current?.Dispose();
            var host = Current = new AndroidHost(app, dataDir);
            try
            {
                host.Start(types[0], intent);
            }
            catch
            {
                host.looper.Quit();
                Current = null;
                throw;
            }
            return host;
        }

        void Start(Type activityType, Intent intent) => Invoke(() =>
        {
            var application = new Application();
            Application.Context = application;
            application.OnCreate();
            Activity = (Activity)Activator.CreateInstance(activityType);
            Activity.Intent = intent ?? new Intent(application, activityType).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
            resumed = true;
        });

        #region Main thread

        void Crash(Exception e)
        {
            lock (errors)
                errors.Add(e);
            Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
        }

        public void Post(Action action) => looper.Enqueue(action, 0);

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>Runs the function on the main thread and waits for it; its exception is thrown here.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (looper.IsCurrentThread)
                return function();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            looper.Enqueue(() =>
            {
                try { result = function(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, 0);
            done.Wait();
            error?.Throw();
            return result;
        }

        /// <summary>Checks the condition on the main thread until it holds or the time is up.</summary>
        public bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        #endregion

        #region What the user and the system do

        // A push message comes: the system starts the app's service registered for the messaging intent and hands it the data.
        public void Push(IDictionary<string, string> data) => Invoke(() =>
        {
            var intent = new Intent("com.google.firebase.MESSAGING_EVENT");
            foreach (var entry in data)
                intent.PutExtra(entry.Key, entry.Value);
            var type = app.GetTypes().Single(t => t.IsSubclassOf(typeof(Service)) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            var service = (Service)Activator.CreateInstance(type);
            service.OnCreate();
            service.OnStartCommand(intent, 0, 1);
            service.OnDestroy();
        });

        // The user presses the notification: its intent goes to the app, and it goes away if it cancels itself.
        public void OpenNotification(int id) => Invoke(() =>
        {
            var notification = Notifications[id];
            if (notification.AutoCancel)
                ((NotificationManager)SystemService(Context.NotificationService)).Cancel(id);
            NewIntent(notification.ContentIntent.Intent);
        });

        /// <summary>The screen goes off or the user leaves the app: OnPause, OnStop.</summary>
        public void Sleep() => Invoke(() =>
        {
            Pause();
            Stop();
        });

        /// <summary>The user comes back: OnRestart, OnStart, OnResume.</summary>
        public void Wake() => Invoke(() =>
        {
            Restart();
            Resume();
        });

        /// <summary>An intent (an app link, a notification) comes to the running activity.</summary>
        public void NewIntent(Intent intent) => Invoke(() =>
        {
            Pause();
            lock (started)
                covering.Clear();
            Restart();
            Activity.PerformNewIntent(intent);
            Resume();
        });

        public void BackPressed() => Invoke(() =>
        {
            if (covering.Count > 0)
                ReturnFromStartedActivity(Result.Canceled, null);
            else
                Activity.OnBackPressed();
        });

        /// <summary>The activity the app started last finishes; its result goes to OnActivityResult if it was started for one.</summary>
        public void ReturnFromStartedActivity(Result resultCode, Intent data) => Invoke(() =>
        {
            StartedActivity top;
            lock (started)
            {
                if (covering.Count == 0)
                    throw new InvalidOperationException("No started activity is on the screen");
                top = covering[^1];
                covering.RemoveAt(covering.Count - 1);
            }
            Restart();
            if (top.RequestCode >= 0)
                Activity.PerformActivityResult(top.RequestCode, resultCode, data);
            Resume();
        });

        // The user points the camera at a picture (a file) or at a QR code with the text given.
        public void PointCamera(string pictureFile) => CameraScene = Graphics.BitmapFactory.DecodeFile(pictureFile) ?? throw new ArgumentException("No picture at " + pictureFile);

        public void PointCameraAtQrCode(string text)
        {
            var code = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 400, 400);
            var scene = Graphics.Bitmap.CreateBitmap(code.Width, code.Height, Graphics.Bitmap.Config.Argb8888);
            for (int y = 0; y < code.Height; y++)
                for (int x = 0; x < code.Width; x++)
                    scene.Native.SetPixel(x, y, code[x, y] ? SkiaSharp.SKColors.Black : SkiaSharp.SKColors.White);
            CameraScene = scene;
        }

        // The started activity (a gallery, a camera app) returns the picture file the user chose.
        public void ReturnFromStartedActivity(string pictureFile) =>
            ReturnFromStartedActivity(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(pictureFile)))));

        public void ClickDialogButton(AlertDialog dialog, DialogButtonType which) => Invoke(() => dialog.Click(which));

        void Pause()
        {
            if (resumed)
                Activity.PerformPause();
            resumed = false;
        }

        void Stop()
        {
            if (!stopped)
                Activity.PerformStop();
            stopped = true;
        }

        void Restart()
        {
            if (stopped)
            {
                Activity.PerformRestart();
                Activity.PerformStart();
            }
            stopped = false;
        }

        void Resume()
        {
            if (!resumed)
                Activity.PerformResume();
            resumed = true;
        }

        #endregion

        #region The system's part, called by the stand-in's Android classes

        internal Java.IO.File AppFolder(string name) => Folder(Path.Combine("data", "data", PackageName, name));

        internal Java.IO.File ExternalAppFolder(string name) => Folder(Path.Combine("storage", "emulated", "0", "Android", "data", PackageName, name));

        Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(DataDir, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal ISharedPreferences SharedPreferences(string name)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name, out var prefs))
                    preferences[name] = prefs = new SharedPreferences(Path.Combine(AppFolder("shared_prefs").Path, name + ".xml"));
                return prefs;
            }
        }

        internal Java.Lang.Object SystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        Context.ActivityService => new ActivityManager(),
                        Context.ClipboardService => new ClipboardManager(),
                        Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        Context.LayoutInflaterService => LayoutInflater.From(Application.Context),
                        Context.LocationService => new Android.Locations.LocationManager(),
                        Context.NotificationService => new NotificationManager(),
                        Context.WindowService => new WindowManager(Resources.DisplayMetrics),
                        _ => null,
                    };
                    services[name] = service;
                }
                return service;
            }
        }

        internal Permission CheckPermission(string permission)
        {
            var denied = (System.Environment.GetEnvironmentVariable("ANDROID_DENIED_PERMISSIONS") ?? "").Split(',', StringSplitOptions.TrimEntries);
            return denied.Contains("*") || denied.Contains(permission) ? Permission.Denied : Permission.Granted;
        }

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(CheckPermission).ToArray();
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>Another app's activity (picker, browser, settings) covers the app until <see cref="ReturnFromStartedActivity"/>.</summary>
        internal void StartActivity(Activity from, Intent intent, int requestCode)
        {
            var entry = new StartedActivity(intent, requestCode);
            lock (started)
            {
                started.Add(entry);
                covering.Add(entry);
            }
            Post(() =>
            {
                Pause();
                Stop();
            });
        }

        internal void SendBroadcast(Intent intent)
        {
            lock (broadcasts)
                broadcasts.Add(intent);
        }

        // The device's network for the app's HTTP requests: while the device is offline (FM_OFFLINE, which Plugin.Connectivity also
        // reads) they go to a port nothing listens on, so they fail to connect as on a phone without a connection.
        sealed class Network : IWebProxy
        {
            static readonly Socket closed = Closed();
            static readonly Uri nowhere = new Uri("http://" + closed.LocalEndPoint);

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination) => nowhere;

            public bool IsBypassed(Uri host) => !(System.Environment.GetEnvironmentVariable("FM_OFFLINE") is string offline && (offline == "1" || offline.Equals("true", StringComparison.OrdinalIgnoreCase)));

            static Socket Closed()
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return socket;
            }
        }

        internal void Record(AlertDialog dialog)
        {
            lock (dialogs)
                dialogs.Add(dialog);
        }

        internal void Record(Toast toast)
        {
            lock (toasts)
                toasts.Add(toast.Text);
        }

        internal void Finish(Activity activity) => Post(() =>
        {
            if (activity != Activity || activity.IsDestroyed)
                return;
            Pause();
            Stop();
            activity.PerformDestroy();
            Activity = null;
        });

        #endregion

        /// <summary>Ends the app: the activity is paused, stopped and destroyed, and the main thread ends.</summary>
        public void Dispose()
        {
            if (looper == null)
                return;
            Invoke(() =>
            {
                if (Activity != null && !Activity.IsDestroyed)
                {
                    Pause();
                    Stop();
                    Activity.PerformDestroy();
                }
                Activity = null;
            });
            looper.Quit();
            thread.Join();
            looper = null;
            if (Current == this)
                Current = null;
        }
    }
}
