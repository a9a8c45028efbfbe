using Common.Caching;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    // ReSharper disable once ClassNeverInstantiated.Local
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Local
    // ReSharper disable once InconsistentNaming
    class SignPositionEntry : CacheEntry<SignPosition>
    {
        // ReSharper disable once UnusedMember.Local
        public SignPositionEntry()
        {
        }
    }
}
