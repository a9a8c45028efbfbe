/*
 * Another marker deriving from ISceneRenderer, kept apart from ISceneRendererAR.
 */
namespace Common.DependencyServices
{
    public interface ISceneRendererARDyn : ISceneRenderer
    {
    }
}
