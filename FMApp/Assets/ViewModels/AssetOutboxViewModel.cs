/*
 * Shows the pending actions from the asset and measurement outboxes together in one searchable
 * list, ordered by creation date. The list is rebuilt on construction and whenever the asset
 * outbox changes; pull to refresh fires the asset outbox and then rebuilds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Utilities;
using Common.ViewModels;
using FM.Assets.Caching;
using FM.Measurements.Caching;
using Xamarin.Forms;
using L = Common.Utilities.L;

namespace FMApp.Assets.ViewModels
{
	public class AssetOutboxViewModel : ViewModelSearchable<OutboxItem>
	{
		Outbox<AssetAction> AssetOutbox => Outbox<AssetAction>.Instance;
		Outbox<MeasurementAction> MeasurementOutbox => Outbox<MeasurementAction>.Instance;
		
		
		/// <summary>
		/// The command is created on first access and reused afterwards.
		/// </summary>
		public Command RefreshListCommand => refreshListCommand ?? (refreshListCommand = new Command(ExecutePullToRefresh, () => true));
		Command refreshListCommand;

			public AssetOutboxViewModel()
		{
            PageTitle = L.T("Asset outbox");
			OrderBy = SortType.Date;

			AssetOutbox.Changed += Outbox_Changed;
			UpdateList();
			UpdateStatus();
		}

		public override void DisposeViewModel()
		{
			AssetOutbox.Changed -= Outbox_Changed;
		}

		

		void Outbox_Changed(object sender, AssetAction e)
		{
			UpdateList();
			UpdateStatus();
		}

        /// <summary>
        /// Asset actions come first and measurement actions follow. Items is set to null before the
        /// new collection, so the property changes twice.
        /// </summary>
        private void UpdateList()
        {
            IsBusy = false;
            var assetOutbox = new ObservableCollection<OutboxItem>(AssetOutbox.GetAllActions()
                .Select(x => new OutboxItem(x)));
            
            var measurementOutbox = new ObservableCollection<OutboxItem>(MeasurementOutbox.GetAllActions()
                .Select(x => new OutboxItem(x)));

            foreach (var item in measurementOutbox)
            {
                assetOutbox.Add(item);
            }
            Items = null;
            Items = assetOutbox;

        }


		void UpdateStatus()
		{
			// The empty-state message checks only the asset outbox.
			UpdateNoDataWithDefaultBehaviour(AssetOutbox, L.T("The outbox is empty"));
		}

		void ExecutePullToRefresh()
		{
			IsPullingToRefresh = true;
			Update();
		}

		void Update()
		{
			AssetOutbox.Fire(true);
			UpdateList();
			IsPullingToRefresh = false;
		}

		/// <summary>
		/// Null entries are excluded. Otherwise an item matches when the search words are found in
		/// its title or detail.
		/// </summary>
		protected override bool IncludeItem(string searchString, OutboxItem item)
		{
			if (item == null)
				return false;

			return CalbedexUtil.ContainsWords(searchString, item.Title, item.Detail);
		}
		protected override DateTime? GetOrderByDate(OutboxItem item)
		{
			return item.Created;
		}
	}
}
