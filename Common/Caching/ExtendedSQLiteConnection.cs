/*
 * A SQLite connection whose Execute overloads run a delegate while holding the monitor of the
 * connection itself. ProgramCacheBase and Outbox lock that same object directly, so both forms
 * exclude each other. The monitor is reentrant, so nesting on one thread does not block.
 */
using System;
using SQLite;

namespace Common.Caching
{
    // Shared by several caches: every use locks the connection
    public class ExtendedSQLiteConnection : SQLiteConnection
    {
        public ExtendedSQLiteConnection(string databasePath) : base(databasePath)
        {
        }

        public void Execute(Action<SQLiteConnection> action)
        {
            lock (this)
            {
                action(this);
            }
        }

        public T Execute<T>(Func<SQLiteConnection, T> function)
        {
            lock (this)
            {
                return function(this);
            }
        }

        public void CloseConnection()
        {
            Close();
        }
    }
}
