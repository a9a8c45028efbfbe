/*
 * A Forms activity base that adds callback-based helpers on top of the Android activity lifecycle.
 * Launch and new intents feed their extras to the notification handler, and StartActivity keeps
 * one result callback for OnActivityResult. RequestPermissionsAsync waits on an AutoResetEvent
 * that OnRequestPermissionsResult signals. Memory trims are timestamped in static fields, and back
 * presses go through the popup library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Android.OS;
using Android.Runtime;

using AndroidX.Core.Content;

using static AndroidX.Core.App.ActivityCompat;

using Android.Content;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Common.Utilities;
using Xamarin.Forms.Platform.Android;
using Common.Models;
using Rg.Plugins.Popup;

namespace Common.Droid.Controls
{
    public class ExtentedFormsAppCompatActivity : FormsAppCompatActivity, IOnRequestPermissionsResultCallback
    {
        /// <summary>
        /// Holds only one pending callback, so a second StartActivity before a result replaces the
        /// first. It is cleared after one call, and every launch uses request code 0.
        /// </summary>
        private Action<int, Result, Intent> _resultCallback;
        /// <summary>
        /// Signalled by any permission result; because it auto-resets, each Set releases one
        /// waiter.
        /// </summary>
        private AutoResetEvent stopWaitHandle = new AutoResetEvent(false);
        public event EventHandler PermissionResultReceived;

        private static DateTime lastTrimMemoryEvent = DateTime.MinValue;
        public static DateTime LastTrimMemoryEvent { get { return lastTrimMemoryEvent; } }
        private static DateTime lastCriticalMemoryEvent = DateTime.MinValue;
        public static DateTime LastCriticalMemoryEvent { get { return lastCriticalMemoryEvent; } }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HandleIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleIntent(intent);
        }

        public void StartActivity(Type activityType, Action<int, Result, Intent> resultCallback)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(new Intent(this, activityType), 0);
        }

        public void StartActivity(Intent intent, Action<int, Result, Intent> resultCallback)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, 0);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (_resultCallback != null)
            {
                _resultCallback(requestCode, resultCode, data);
                _resultCallback = null;
            }
        }

        /// <summary>
        /// Ignores its arguments and only wakes the waiter. RequestPermissionsAsync then re-checks
        /// the grants itself, so a partial grant returns false.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            stopWaitHandle.Set();
        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            lastTrimMemoryEvent = DateTime.Now;
            // RunningLow counts as critical too, so LastCriticalMemoryEvent marks both levels.
            if (level == TrimMemory.RunningCritical || level == TrimMemory.RunningLow)
            {
                lastCriticalMemoryEvent = DateTime.Now;
            }

            base.OnTrimMemory(level);
        }

        public async Task<bool> RequestPermissionsAsync(String[] permissions)
        {
            // Before API 23, permissions are granted at install, so this returns true without
            // asking.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (!IsGranted(permissions))
                {
                    RequestPermissions(permissions, 123);

                    // Waits with no timeout through a thread-pool registration instead of blocking
                    // a thread.
                    await WaitHandleAsTask(stopWaitHandle);

                    return IsGranted(permissions);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        public bool IsGranted(string[] permissions)
        {
            return permissions.All(IsGranted);
        }

        public bool IsGranted(string permission)
        {
            return Build.VERSION.SdkInt < BuildVersionCodes.M
                || CheckSelfPermission(permission) == Permission.Granted;
        }

        private static Task WaitHandleAsTask(WaitHandle handle)
        {
            return WaitHandleAsTask(handle, Timeout.InfiniteTimeSpan);
        }

        private static Task WaitHandleAsTask(WaitHandle handle, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<object>();
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) =>
            {
                var localTcs = (TaskCompletionSource<object>)state;
                if (timedOut)
                {
                    localTcs.SetCanceled();
                }
                else
                {
                    localTcs.SetResult(null);
                }
            }, tcs, timeout, executeOnlyOnce: true);
            // Unregisters the thread-pool wait once the task completes; with the infinite timeout
            // used here, the task is never cancelled.
            tcs.Task.ContinueWith((_, state) => ((RegisteredWaitHandle)state).Unregister(null), registration, TaskScheduler.Default);
            return tcs.Task;
        }

        public override void OnBackPressed()
        {
            // The default back handling is passed to the popup library as a callback rather than
            // called directly.
            Popup.SendBackPressed(() => base.OnBackPressed());
        }

        private static void HandleIntent(Intent intent)
        {
            PushNotifications.NotificationPressed(IntentExtrasToDictionary(intent));
        }

        private static Dictionary<string, string> IntentExtrasToDictionary(Intent intent)
        {
            // Returns null when there are no extras or the DLXNOTIFICATION key is absent.
            // GetString yields null for values stored as other types.
            var keyValues = intent.Extras?.KeySet()?.ToDictionary(key => key, key => intent.Extras.GetString(key));
            var isNotification = keyValues?.ContainsKey("DLXNOTIFICATION") ?? false;
            return isNotification ? keyValues : null;
        }
    }
}
