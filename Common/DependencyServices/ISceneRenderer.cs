namespace Common.DependencyServices
{
    /// <summary>
    /// A platform renderer of 3D models.
    /// </summary>
    public interface ISceneRenderer
    {
    }
}
