/*
 * Declares a marker interface with no members, shared by scene renderers.
 */
namespace Common.DependencyServices
{
    public interface ISceneRenderer
    {
    }
}
