using System;
using Common.Models;

namespace Common.Caching.Synchronization
{
    /// <summary>
    /// What an <see cref="Outbox{T}"/> needs of its actions, whatever data they carry.
    /// </summary>
    public abstract class SyncActionBase
    {
        /// <summary>The object the action changes; 0 for an object not yet created on the server.</summary>
        public int ObjectID { get; set; }

        /// <summary>The sign-in of the user who made the change, sent with the action.</summary>
        public string Auth { get; set; } = UserData.Auth;

        public DateTime Created { get; set; } = DateTime.Now;

        /// <summary>Why the server refused the action the last time it was sent; null when it has not been refused.</summary>
        public string ErrorMessage { get; set; }

        internal Action<Exception> Completed;

        /// <summary>Sends the action; ends with <see cref="DispatchProcessSucceededEvent"/> or <see cref="DispatchProcessFailedEvent"/>.</summary>
        public abstract void Process();

        protected void DispatchProcessSucceededEvent()
        {
            Completed?.Invoke(null);
        }

        protected void DispatchProcessFailedEvent(Exception exception)
        {
            Completed?.Invoke(exception ?? new Exception(Utilities.L.T("An error occurred")));
        }
    }
}
