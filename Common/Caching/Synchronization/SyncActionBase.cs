/*
 * Base for an action queued in Outbox. Process must end by calling one of the two dispatch
 * methods, because sending stays claimed until one runs.
 */
using System;
using Common.Models;

namespace Common.Caching.Synchronization
{
    public abstract class SyncActionBase
    {
        // 0 for an object not yet created on the server
        public int ObjectID { get; set; }

        /// <summary>
        /// Taken from UserData when the action is created and serialized with it.
        /// </summary>
        public string Auth { get; set; } = UserData.Auth;

        public DateTime Created { get; set; } = DateTime.Now;

        public string ErrorMessage { get; set; }

        internal Action<Exception> Completed;

        public abstract void Process();

        protected void DispatchProcessSucceededEvent()
        {
            Completed?.Invoke(null);
        }

        protected void DispatchProcessFailedEvent(Exception exception)
        {
            // A null exception becomes a plain Exception, which Outbox treats as a lasting failure
            // rather than a lost connection.
            Completed?.Invoke(exception ?? new Exception(Utilities.L.T("An error occurred")));
        }
    }
}
