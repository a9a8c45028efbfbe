/*
 * Base class for file-store folder view models. It adds change-notifying footer and visibility
 * properties, searches items by their text and description, and sorts them by file name.
 */
namespace FM.ModuleFileStore.ViewModels
{
	using global::Common.ViewModels;

	public abstract class FolderViewModelBase : ViewModelSearchable<FileStoreListItem>
	{
		public string Description { get; protected set; }

		bool showData;
		public bool ShowData
		{
			get { return showData; }
			set
			{
				// Notifies only when the value really changes; the other setters here follow the
				// same pattern.
				if (showData == value) return;
				showData = value;
				OnPropertyChanged();
			}
		}

		bool showRefreshButton;
		public bool ShowRefreshButton
		{
			get { return showRefreshButton; }
			set
			{
				if (showRefreshButton == value) return;
				showRefreshButton = value;
				OnPropertyChanged();
			}
		}

		string footerText;
		public string FooterText
		{
			get { return footerText; }
			set
			{
				if (footerText == value) return;
				footerText = value;
				OnPropertyChanged();
			}
		}

		string footerDetailText;
		public string FooterDetailText
		{
			get { return footerDetailText; }
			set
			{
				if (footerDetailText == value) return;
				footerDetailText = value;
				OnPropertyChanged();
			}
		}

		public abstract void Update(bool loadFromCache);

		public abstract void UpdateStatus();

		/// <summary>
		/// Matching is passed to CalbedexUtil.ContainsWords with the item's text and description.
		/// </summary>
		protected override bool IncludeItem(string searchString, FileStoreListItem item)
		{
			return global::Common.Utilities.CalbedexUtil.ContainsWords(searchString, item.Text, item.Description);
		}

		protected override string GetOrderByString(FileStoreListItem item)
		{
			return item.Text;
		}
	}
}
