/*
 * Two mapping states; MappingUpdater sets Mapping while a point cloud is being converted.
 */
namespace Common.AR
{
    public enum MappingStatus
    {
        Idle,
        Mapping
    }
}
