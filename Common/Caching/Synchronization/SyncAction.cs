namespace Common.Caching.Synchronization
{
    /// <summary>
    /// A change made on the device, kept in an <see cref="Outbox{T}"/> until the server has it.
    /// </summary>
    public abstract class SyncAction<T> : SyncActionBase
    {
        public T Data { get; set; }
    }
}
