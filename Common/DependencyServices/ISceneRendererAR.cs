namespace Common.DependencyServices
{
    /// <summary>
    /// A platform renderer of 3D models for augmented reality.
    /// </summary>
    public interface ISceneRendererAR : ISceneRenderer
    {
    }
}
