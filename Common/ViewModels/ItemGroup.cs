/*
 * An observable list of items that carries a group name, used as one section of a grouped list.
 */
using System.Collections.ObjectModel;

namespace Common.ViewModels
{
    public class ItemGroup : ObservableCollection<object>
    {
        public string Name { get; set; }
    }
}
