namespace Common.DependencyServices
{
    /// <summary>
    /// A platform renderer of 3D models for augmented reality with dynamic masking.
    /// </summary>
    public interface ISceneRendererARDyn : ISceneRenderer
    {
    }
}
