using System.Collections.ObjectModel;

namespace Common.ViewModels
{
    /// <summary>
    /// A named group of items, for a grouped list.
    /// </summary>
    public class ItemGroup : ObservableCollection<object>
    {
        public string Name { get; set; }
    }
}
