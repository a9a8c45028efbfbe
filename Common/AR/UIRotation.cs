/*
 * Four interface rotations in quarter turns, numbered 0 to 3 in declared order.
 */
namespace Common.AR
{
    public enum UIRotation
    {
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }
}
