/*
 * Data holder handed to the AR page: the selection, the loaded model data and the view filter.
 */
using Common.BimEngine.Loader;
using FMApp.DependencyServices;

namespace Common.ViewModels
{
    public class ARViewModel : ViewModelBase
    {
        public BimSelection Selection { get; set; }

        public LoadedModelData FreeModelData { get; set; }

        public int ViewFilterID { get; set; }
    }
}
