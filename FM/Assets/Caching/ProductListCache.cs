/*
 * Caches one remote product list per classification code in SQLite; setting Filter drops the list
 * and resets the base cache, a load reads the row for the filter's code or fetches it, and
 * SaveToCache replaces that row.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using FM.Service;
using static FM.Service.WS;
using SQLite;
using Xamarin.Forms;

namespace FM.Assets.Caching
{
	public class ProductListCache : ProgramCacheBase
	{
		private ProductFilter _Filter;
		public ProductFilter Filter
		{
			get { return _Filter; }
			set
			{
				_Filter = value;
				Products = null;
				Reset();
			}
		}

		public List<ProductListItem> Products { get; private set; }

		public ProductListCache(ExtendedSQLiteConnection database)
			: base(database)
		{
			database.CreateTable<ProductListEntry>();
		}

		protected override void LoadRemoteData()
		{
			S.BeginGetProductList(Filter, LoadRemoteFailed, r =>
			{
				Products = r;
				FinishedUpdating();
			});
		}

		public override void Clear()
		{
			lock (Database)
			{
				Database.DeleteAll<ProductListEntry>();
			}
		}

		protected override void SaveToCache()
		{
			lock (Database)
			{
				// Removes the earlier row for this code so one row per code remains for GetEntry
				// to find.
				Database.Table<ProductListEntry>().Delete(o => o.ClassificationCode == Filter.ClassificationCode);
				Database.Insert(new ProductListEntry
				{
					Data = new ProductListWrapper
					{
						Items = Products
					},
					ClassificationCode = Filter.ClassificationCode
				});
			}
		}

		protected override bool LoadFromCache()
		{
			ProductListEntry result = GetEntry();
			if (result != null)
			{
				Products = result.Data.Items;
				return true;
			}

			return false;
		}

		private ProductListEntry GetEntry()
		{
			lock (Database)
			{
				ProductListEntry e;
				// A null and an empty code are treated alike: either filter value matches rows
				// stored with null or an empty string.
				if (string.IsNullOrEmpty(Filter.ClassificationCode))
				{
					e = Database.Table<ProductListEntry>().Where(o => o.ClassificationCode == null || o.ClassificationCode == "").FirstOrDefault();
				}
				else
				{
					e = Database.Table<ProductListEntry>().Where(o => o.ClassificationCode == Filter.ClassificationCode).FirstOrDefault();
				}
				return e;
			}
		}

		public class ProductListEntry : CacheEntry<ProductListWrapper>
		{
			public string ClassificationCode { get; set; }
		}

		public class ProductListWrapper
		{
			public List<ProductListItem> Items { get; set; }
		}
	}
}
