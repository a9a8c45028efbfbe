// Stand-in for the push libraries 002 binds to (Firebase messaging and instance id, Google Play services tasks, Azure notification hubs): plain; a token is handed out and registrations are kept.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Gms.Tasks
{
    public abstract class Task : Java.Lang.Object
    {
        public abstract bool IsComplete { get; }
        public abstract bool IsSuccessful { get; }
        public abstract Java.Lang.Object Result { get; }
    }

    sealed class CompletedTask : Task
    {
        public CompletedTask(Java.Lang.Object result)
        {
            Result = result;
        }

        public override bool IsComplete => true;
        public override bool IsSuccessful => true;
        public override Java.Lang.Object Result { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        /// <summary>
        /// Reads Result at once, where the real extension awaits the task's completion.
        /// </summary>
        public static Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : class =>
            System.Threading.Tasks.Task.FromResult(task.Result as TResult);
    }
}

namespace Firebase.Iid
{
    public interface IInstanceIdResult
    {
        string Id { get; }
        string Token { get; }
    }

    /// <summary>One instance id and token for the app's install.</summary>
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        readonly string id = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Completes at once with a token built from the id, while Firebase fetches the token from
        /// its servers and completes later.
        /// </summary>
        public Android.Gms.Tasks.Task GetInstanceId() => new Android.Gms.Tasks.CompletedTask(new Result(id, "token-" + id));

        sealed class Result : Java.Lang.Object, IInstanceIdResult
        {
            public Result(string id, string token)
            {
                Id = id;
                Token = token;
            }

            public string Id { get; }
            public string Token { get; }
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public override IBinder OnBind(Intent intent) => null;

        // The messaging intent carries the message's data as its extras.
        public override Android.App.StartCommandResult OnStartCommand(Intent intent, Android.App.StartCommandFlags flags, int startId)
        {
            var data = new Dictionary<string, string>();
            foreach (string key in intent.Extras?.KeySet() ?? new string[0])
                data[key] = intent.GetStringExtra(key);
            OnMessageReceived(new RemoteMessage(data));
            return Android.App.StartCommandResult.NotSticky;
        }

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration : Java.Lang.Object
    {
        internal Registration(string pnsHandle, string[] tags)
        {
            PNSHandle = pnsHandle;
            Tags = tags;
        }

        public string PNSHandle { get; }
        public ICollection<string> Tags { get; }
    }

    public class NotificationHub : Java.Lang.Object
    {
        static readonly Dictionary<string, Registration> registrations = new Dictionary<string, Registration>();
        readonly string hubName;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            // Ignores the connection string and the context; registrations stay in this process
            // and never reach an Azure hub.
            hubName = notificationHubPath;
        }

        /// <summary>The hubs' current registrations, by hub name.</summary>
        public static IReadOnlyDictionary<string, Registration> Registrations { get { lock (registrations) return new Dictionary<string, Registration>(registrations); } }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            var registration = new Registration(pnsHandle, tags);
            lock (registrations)
                registrations[hubName] = registration;
            return registration;
        }

        public void UnregisterAll(string pnsHandle)
        {
            lock (registrations)
                if (registrations.TryGetValue(hubName, out var registration) && registration.PNSHandle == pnsHandle)
                    registrations.Remove(hubName);
        }
    }
}
