/*
 * One queued action as a row: Outbox holds the action type's simple name, and Serialized holds its
 * JSON.
 */
using SQLite;

namespace Common.Caching.Synchronization
{
    class OutboxEntry
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public string Outbox { get; set; }

        public string Serialized { get; set; }
    }
}
