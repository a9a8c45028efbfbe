using Common.Caching;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    // ReSharper disable once ClassNeverInstantiated.Local
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Local
    // ReSharper disable once InconsistentNaming
    class LayerFieldEntry : CacheEntry<LayerFieldMobile>
    {
        /// <summary>
        /// sqlite-net maps this public property to its own column beside the cached
        /// LayerFieldMobile.
        /// </summary>
        public int ObjectType { get; set; }

        // ReSharper disable once UnusedMember.Local
        public LayerFieldEntry()
        {
        }
    }
}
