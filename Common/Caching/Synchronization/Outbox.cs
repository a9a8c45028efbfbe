/*
 * A persistent first-in, first-out queue of sync actions for one action type. The actions are
 * stored as JSON rows in the outbox database and mirrored in memory as pairs of row ID and action.
 * Fire sends them one at a time in insertion order. Each success removes its row and starts the
 * next; a lost connection stops and keeps the head unchanged; any other error marks the head with
 * ErrorMessage and stops. A marked head blocks the queue until Fire is called with retryFailed.
 * All events reach listeners on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Connectivity;
using RalsaRo.RPC;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Caching.Synchronization
{
    public class Outbox<T> where T : SyncActionBase, new()
    {
        static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        static readonly Lazy<Outbox<T>> instance = new Lazy<Outbox<T>>(() => new Outbox<T>());
        public static Outbox<T> Instance => instance.Value;

        /// <summary>
        /// Guarded by sync, together with sending; the database has its own lock on the connection.
        /// </summary>
        readonly List<KeyValuePair<int, T>> actions = new List<KeyValuePair<int, T>>();
        readonly object sync = new object();
        /// <summary>
        /// True from a connected Fire until StopSending; while it is true, Fire does nothing.
        /// </summary>
        bool sending;

        public event EventHandler<T> Changed;

        public event EventHandler<T> Sent;

        public event EventHandler<T> Failed;

        public event EventHandler NoInternet;

        Outbox()
        {
            lock (OutboxDatabase.Connection)
            {
                // Rows are filtered by the simple type name and read in ID order, so the queue
                // order survives a restart.
                foreach (var entry in OutboxDatabase.Connection.Table<OutboxEntry>().Where(x => x.Outbox == typeof(T).Name).OrderBy(x => x.ID))
                {
                    actions.Add(new KeyValuePair<int, T>(entry.ID, JsonConvert.DeserializeObject<T>(entry.Serialized, SerializerSettings)));
                }
            }
        }

        public void AddAction(T action)
        {
            var entry = new OutboxEntry { Outbox = typeof(T).Name, Serialized = JsonConvert.SerializeObject(action, SerializerSettings) };
            lock (OutboxDatabase.Connection)
            {
                // The insert fills entry.ID, which the in-memory pair needs so that Remove and
                // Store can find the row later. Adding does not start sending; call Fire for that.
                OutboxDatabase.Connection.Insert(entry);
            }
            lock (sync)
            {
                actions.Add(new KeyValuePair<int, T>(entry.ID, action));
            }
            Raise(() => Changed?.Invoke(this, action));
        }

        public List<T> GetAllActions()
        {
            lock (sync)
            {
                // Returns a new list, but the action objects are shared with the queue.
                return actions.Select(x => x.Value).ToList();
            }
        }

        public int GetAllActionsCount()
        {
            lock (sync)
            {
                return actions.Count;
            }
        }

        public List<T> GetActions(int objectID)
        {
            lock (sync)
            {
                // ObjectID 0 matches every queued action for objects not yet created on the
                // server.
                return actions.Select(x => x.Value).Where(x => x.ObjectID == objectID).ToList();
            }
        }

        public bool ContainsAction(int objectID)
        {
            lock (sync)
            {
                return actions.Any(x => x.Value.ObjectID == objectID);
            }
        }

        public void Fire(bool retryFailed = false)
        {
            // read before the send is claimed: a try that finds no connection never holds the claim while the connection returns
            bool connected = CrossConnectivity.Current.IsConnected;
            lock (sync)
            {
                // With an empty queue or a send already running there is nothing to do, and
                // NoInternet is not raised.
                if (sending || actions.Count == 0)
                {
                    return;
                }
                sending = connected;
            }

            if (!connected)
            {
                Raise(() => NoInternet?.Invoke(this, EventArgs.Empty));
                return;
            }
            SendNext(retryFailed);
        }

        void SendNext(bool retryFailed)
        {
            KeyValuePair<int, T> next;
            lock (sync)
            {
                // Peeks at the head without removing it. On an empty list the default pair has a
                // null action, which stops sending.
                next = actions.FirstOrDefault();
            }
            var action = next.Value;
            if (action == null || (action.ErrorMessage != null && !retryFailed))
            {
                StopSending();
                return;
            }

            // Set before Process so the action can report back. It clears itself first, so any
            // later report from the same action is ignored.
            action.Completed = error =>
            {
                action.Completed = null;
                if (error == null)
                {
                    Remove(next);
                    Raise(() =>
                    {
                        Sent?.Invoke(this, action);
                        Changed?.Invoke(this, action);
                    });
                    // Continues with the next action from inside the callback, on whichever thread
                    // the action reported.
                    SendNext(retryFailed);
                }
                else if (error is BaseClient.NetworkException)
                {
                    // The action is kept without an ErrorMessage, so the next Fire sends it again.
                    StopSending();
                    Raise(() => NoInternet?.Invoke(this, EventArgs.Empty));
                }
                else
                {
                    action.ErrorMessage = error.Message;
                    // Persisting the ErrorMessage keeps the queue blocked after a restart too.
                    Store(next);
                    StopSending();
                    Raise(() =>
                    {
                        Failed?.Invoke(this, action);
                        Changed?.Invoke(this, action);
                    });
                }
            };

            try
            {
                action.Process();
            }
            catch (Exception e)
            {
                // A synchronous throw from Process goes through the same callback, so it counts as
                // a failure unless the action had already reported.
                action.Completed?.Invoke(e);
            }
        }

        // Listeners change what the pages show; the server's answers arrive on another thread
        static void Raise(Action raise)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(raise);
            }
            else
            {
                raise();
            }
        }

        void StopSending()
        {
            lock (sync)
            {
                sending = false;
            }
        }

        void Remove(KeyValuePair<int, T> item)
        {
            lock (sync)
            {
                // Matches the pair by both row ID and action.
                actions.Remove(item);
            }
            lock (OutboxDatabase.Connection)
            {
                OutboxDatabase.Connection.Delete<OutboxEntry>(item.Key);
            }
        }

        void Store(KeyValuePair<int, T> item)
        {
            lock (OutboxDatabase.Connection)
            {
                // Overwrites the row with the action's current JSON. Completed is an internal
                // field, so Json.NET's default rules leave it out.
                OutboxDatabase.Connection.Update(new OutboxEntry { ID = item.Key, Outbox = typeof(T).Name, Serialized = JsonConvert.SerializeObject(item.Value, SerializerSettings) });
            }
        }
    }
}
