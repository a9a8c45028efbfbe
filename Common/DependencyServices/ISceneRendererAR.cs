/*
 * Marks an AR scene renderer, adding nothing to ISceneRenderer.
 */
namespace Common.DependencyServices
{
    public interface ISceneRendererAR : ISceneRenderer
    {
    }
}
