using FM.Service;

namespace FM.Common.Caching
{
    // ReSharper disable once ClassNeverInstantiated.Local
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Local
    // ReSharper disable once InconsistentNaming
    class FloorEntry : global::Common.Caching.CacheEntry<FloorInfo>
    {
        // ReSharper disable once UnusedMember.Local
        public FloorEntry()
        {
        }
    }
}
