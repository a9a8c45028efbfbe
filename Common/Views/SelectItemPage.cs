/*
 * A searchable pick list. The items are sorted by name when sortType is nameasc and otherwise kept
 * in the given order, and they are filtered as the search text changes. Tapping an item raises
 * ItemSelected with it, and Cancel raises Cancelled. Navigation is left to the handlers of these
 * events. A given selectedItem is only marked Checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Controls;
using Common.Utilities;
using Common.ViewModels;

namespace Common.Views
{
    public class SelectItemPage : ContentPage
    {
        readonly List<ListItem> Items;
        readonly ListView List;

        public SelectItemPage(string title, List<ListItem> items, ListItem selectedItem = null, SortType? sortType = null)
        {
            Title = title;
            // Sorting builds a new list. Otherwise the caller's own list is kept, so changes the
            // caller makes to it show up on the next filter.
            Items = sortType == SortType.nameasc ? items.OrderBy(x => x.Name).ToList() : items;
            if (selectedItem != null)
                selectedItem.Checked = true;

            var search = new SearchBar { Placeholder = L.T("Search") };
            search.TextChanged += (sender, e) => ShowItems(e.NewTextValue);

            List = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
            List.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding(nameof(ListItem.Name)));
            List.ItemTemplate.SetBinding(TextCell.DetailProperty, new Binding(nameof(ListItem.Detail)));
            List.ItemTapped += (sender, e) => ItemSelected?.Invoke(this, (ListItem)e.Item);
            // Runs the filter once with no text, so the list starts filled with every item.
            ShowItems(null);

            Content = new StackLayout { Children = { search, List } };
            ToolbarItems.Add(new ToolbarItem { Text = L.T("Cancel"), Order = ToolbarItemOrder.Primary, Command = new Command(() => Cancelled?.Invoke(this, EventArgs.Empty)) });
        }

        public event EventHandler<ListItem> ItemSelected;

        public event EventHandler Cancelled;

        void ShowItems(string searchText)
        {
            // A null separator splits on whitespace and drops empty pieces. Empty text yields no
            // words, and All over no words is true, so every item shows. The text "ab  cd" yields
            // two words, and an item stays only if its Name, a space and its Detail contain both
            // words, ignoring case.
            var words = (searchText ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            List.ItemsSource = Items.Where(x => words.All(w => (x.Name + " " + x.Detail).IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToList();
        }
    }
}
