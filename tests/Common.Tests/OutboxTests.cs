/*
 * Drives the shared Outbox<NoteAction> singleton through offline, refused and unreachable sends,
 * with NoteAction as the queued action type. NoteAction's Process asks the static Server function
 * for an error and reports success or failure from that answer, and each success is recorded in
 * Sent. The constructor resets the connection, the server and the outbox before each test, so
 * neither the static Sent list nor the singleton carries anything from one test to the next. That
 * rests on the tests running one at a time, which the assembly attribute in TestFileSystem.cs
 * sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.DependencyServices;
using Common.Caching.Synchronization;
using Plugin.Connectivity;
using RalsaRo.RPC;
using SQLite;
using Xunit;

namespace Common.Tests
{
    /// <summary>An action as the app's are: the server's answer ends it with success or failure.</summary>
    public class NoteAction : SyncAction<string>
    {
        /// <summary>
        /// Static so each test can read what any NoteAction sent; the constructor clears it.
        /// </summary>
        public static readonly List<string> Sent = new List<string>();
        /// <summary>
        /// Returns null to accept a note, or the exception to report; tests swap it to make the
        /// server refuse or be unreachable.
        /// </summary>
        public static Func<string, Exception> Server = note => null;

        public override void Process()
        {
            var error = Server(Data);
            if (error == null)
            {
                Sent.Add(Data);
                DispatchProcessSucceededEvent();
            }
            else
            {
                DispatchProcessFailedEvent(error);
            }
        }
    }

    public class OutboxTests
    {
        static OutboxTests()
        {
            // Runs once, before the instance field reads the singleton, so the outbox's database
            // file ends up in a fresh temporary folder.
            TestFileSystem.Register();
        }

        readonly Outbox<NoteAction> outbox = Outbox<NoteAction>.Instance;

        public OutboxTests()
        {
            CrossConnectivity.SetConnected(true);
            NoteAction.Server = note => null;
            // Fire(true) also resends failed actions, as the second test checks, so whatever an
            // earlier test left queued is sent to the accepting server and the queue starts empty;
            // Sent is cleared only after that.
            outbox.Fire(true);
            NoteAction.Sent.Clear();
        }

        [Fact]
        public void Actions_made_offline_are_kept_in_the_database_and_sent_in_order_when_online()
        {
            bool noInternet = false;
            EventHandler onNoInternet = (s, e) => noInternet = true;
            outbox.NoInternet += onNoInternet;
            // Offline, Fire must keep all three actions and raise NoInternet instead of sending
            // them.
            CrossConnectivity.SetConnected(false);
            foreach (var note in new[] { "first", "second", "third" })
            {
                outbox.AddAction(new NoteAction { Data = note, ObjectID = 7 });
            }
            outbox.Fire();
            // NoInternet may arrive after Fire returns, so the test waits up to five seconds for
            // it.
            Assert.True(SpinWait.SpinUntil(() => noInternet, 5000), "told on the main thread");
            outbox.NoInternet -= onNoInternet;

            Assert.Empty(NoteAction.Sent);
            Assert.True(outbox.ContainsAction(7));
            using (var database = new SQLiteConnection(Path.Combine(DependencyServiceFactory.FileSystem.RootFolderPath, "Outbox.db3")))
            {
                // All three notes are rows of OutboxEntry in Outbox.db3 under the root folder,
                // tagged with the outbox name 'NoteAction'.
                Assert.Equal(3, database.ExecuteScalar<int>("select count(*) from OutboxEntry where Outbox = 'NoteAction'"));
            }

            CrossConnectivity.SetConnected(true);
            outbox.Fire();

            // Back online, one Fire sends the queue in the order the actions were added and
            // empties it.
            Assert.Equal(new[] { "first", "second", "third" }, NoteAction.Sent);
            Assert.Equal(0, outbox.GetAllActionsCount());
        }

        [Fact]
        public void A_refused_action_stops_the_sending_keeps_its_error_and_is_sent_again_only_when_failed_ones_are_retried()
        {
            // Only "refused" fails, with a ServerException whose second argument becomes the
            // action's ErrorMessage.
            NoteAction.Server = note => note == "refused" ? new BaseClient.ServerException("Error", "Unknown work order") : null;
            outbox.AddAction(new NoteAction { Data = "refused" });
            outbox.AddAction(new NoteAction { Data = "after" });

            outbox.Fire();
            // The refusal stops the run: "after", queued behind it, is not sent either.
            Assert.Empty(NoteAction.Sent);
            Assert.Equal("Unknown work order", outbox.GetAllActions().First().ErrorMessage);

            NoteAction.Server = note => null;
            outbox.Fire();
            // The server now accepts, yet a plain Fire still skips the failed action and
            // everything behind it.
            Assert.Empty(NoteAction.Sent);

            outbox.Fire(true);
            // Fire(true) resends the failed action and the one after it, still in order.
            Assert.Equal(new[] { "refused", "after" }, NoteAction.Sent);
        }

        [Fact]
        public void An_action_that_cannot_reach_the_server_waits_without_an_error()
        {
            bool noInternet = false;
            EventHandler onNoInternet = (s, e) => noInternet = true;
            outbox.NoInternet += onNoInternet;
            // A NetworkException counts as no connection rather than a refusal: NoInternet is
            // raised and no error is stored on the action.
            NoteAction.Server = note => new BaseClient.NetworkException("Connection refused");
            outbox.AddAction(new NoteAction { Data = "waiting" });

            outbox.Fire();
            Assert.True(SpinWait.SpinUntil(() => noInternet, 5000), "told on the main thread");
            outbox.NoInternet -= onNoInternet;

            Assert.Null(outbox.GetAllActions().Single().ErrorMessage);
            NoteAction.Server = note => null;
            // Unlike the refused case, a plain Fire sends the waiting action once the server
            // accepts.
            outbox.Fire();
            Assert.Equal(new[] { "waiting" }, NoteAction.Sent);
        }
    }
}
