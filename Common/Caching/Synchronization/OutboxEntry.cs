using SQLite;

namespace Common.Caching.Synchronization
{
    /// <summary>
    /// An action waiting in an outbox, in the table all outboxes share in Outbox.db3.
    /// </summary>
    class OutboxEntry
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed]
        public string Outbox { get; set; }

        public string Serialized { get; set; }
    }
}
