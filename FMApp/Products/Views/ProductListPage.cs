/*
 * Lets the user pick a product from the shared product list cache, narrowed by a search box, with
 * a leading "No product" entry. The constructor sets the cache's filter, subscribes to its
 * changes, asks it to update and shows what is cached now. Each matching cache change or search
 * edit rebuilds the list. A tap unsubscribes, raises ProductEventHandler with the item and pops
 * the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Common.Utilities;
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Products.Views
{
    public class ProductListPage : ContentPage
    {
        public event EventHandler<ProductListItem> ProductEventHandler;

        readonly ProductFilter filter;
        readonly ListView list;
        string searchText = "";

        ProductListCache Cache => UserCache.Instance.ProductListCache;

        public ProductListPage(ProductFilter filter, string classificationName)
        {
            this.filter = filter;
            Title = string.IsNullOrEmpty(classificationName) ? L.T("Products") : classificationName;

            var search = new SearchBar { Placeholder = L.T("Search"), BackgroundColor = Color.White };
            search.TextChanged += (sender, e) => { searchText = e.NewTextValue ?? ""; ShowProducts(); };

            list = new ListView { HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(TextCell)) };
            list.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding(nameof(ProductListItem.Title)));
            list.ItemTemplate.SetBinding(TextCell.DetailProperty, new Binding(nameof(ProductListItem.Detail)));
            list.ItemTapped += Product_Tapped;

            Content = new StackLayout { Spacing = 0, Children = { search, list } };

            Cache.Filter = filter;
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Update(true);
            ShowProducts();
        }

        void Cache_CacheChanged(object sender, EventArgs e)
        {
            // The cache is shared, so a change made under another page's filter is ignored here;
            // the refresh is marshalled to the main thread.
            if (Cache.Filter == filter)
                Device.BeginInvokeOnMainThread(ShowProducts);
        }

        void ShowProducts()
        {
            // The sentinel with MasterID -1 always comes first and is never filtered by the
            // search.
            var products = new List<ProductListItem> { new ProductListItem { MasterID = -1, Title = L.T("No product") } };
            // A null product list is treated as empty.
            products.AddRange((Cache.Products ?? new List<ProductListItem>())
                .Where(p => CalbedexUtil.ContainsWords(searchText, p.Title, p.Detail))
                .OrderBy(p => p.Title));
            list.ItemsSource = products;
        }

        void Product_Tapped(object sender, ItemTappedEventArgs e)
        {
            // Unsubscribing first stops later cache changes from refreshing a page that is being
            // left.
            Cache.CacheChanged -= Cache_CacheChanged;
            ProductEventHandler?.Invoke(this, (ProductListItem)e.Item);
            Navigation.PopAsyncFixed();
        }
    }
}
