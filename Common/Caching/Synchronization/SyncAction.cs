/*
 * Adds a typed payload, Data, to a queued sync action.
 */
namespace Common.Caching.Synchronization
{
    public abstract class SyncAction<T> : SyncActionBase
    {
        public T Data { get; set; }
    }
}
