// Stand-in for Android.App.Activity and Application of Mono.Android: the lifecycle callbacks the host drives, results, permissions and the activity's window.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Application : ContextWrapper
    {
        public Application() : base(null) { }

        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        View contentView;

        public Activity() : base(null) { }

        public Intent Intent { get; set; }
        public Application Application => (Application)Android.App.Application.Context;
        public override Context ApplicationContext => Application;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public string Title { get; set; }
        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public View CurrentFocus => contentView?.FindFocus();

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void PerformDestroy()
        {
            IsDestroyed = true;
            OnDestroy();
        }

        /// <summary>
        /// These callbacks do nothing here, so an override that skips the base call goes unnoticed.
        /// Android throws SuperNotCalledException when overrides of onCreate, onStart, onResume,
        /// onPause, onStop or onDestroy do not call through to the base.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnTrimMemory(TrimMemory level) { }

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            IsFinishing = true;
            AndroidHost.Current.Finish(this);
        }

        public override void StartActivity(Intent intent) => AndroidHost.Current.StartActivity(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.Current.StartActivity(this, intent, requestCode);

        public void RequestPermissions(string[] permissions, int requestCode) => AndroidHost.Current.RequestPermissions(this, permissions, requestCode);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        public void SetContentView(View view) => contentView = view;

        public void SetContentView(int layoutResId) => contentView = LayoutInflater.Inflate(layoutResId, null);

        public View FindViewById(int id) => contentView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null) { }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public class ActivityManager : Java.Lang.Object
    {
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            // The figures come from the .NET garbage collector's view of this process: its
            // available memory and its memory load. Android instead fills MemoryInfo with
            // device-wide memory figures.
            var info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
            outInfo.Threshold = info.HighMemoryLoadThresholdBytes;
            outInfo.LowMemory = info.MemoryLoadBytes >= info.HighMemoryLoadThresholdBytes;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
            public long TotalMem { get; set; }
            public long Threshold { get; set; }
            public bool LowMemory { get; set; }
        }
    }
}
