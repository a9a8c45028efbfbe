using Common.BimEngine.Loader;
using FMApp.DependencyServices;

namespace Common.ViewModels
{
    /// <summary>What the augmented reality page shows: the selection it was opened with and the building's model.</summary>
    public class ARViewModel : ViewModelBase
    {
        public BimSelection Selection { get; set; }

        public LoadedModelData FreeModelData { get; set; }

        public int ViewFilterID { get; set; }
    }
}
