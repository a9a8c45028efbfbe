/*
 * Backs the outbox page and lists queued work-order and help-desk actions together as searchable
 * OutboxItem rows. The constructor subscribes to Changed on both outbox singletons and builds the
 * list. Each change rebuilds the whole list and refreshes the empty-state text. Pull-to-refresh
 * fires both outboxes before rebuilding, and Dispose removes the Changed handlers so that this
 * instance stops receiving updates.
 */
using Common.Utilities;
using FM.PreventiveMaintenance.Caching;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Common.ViewModels;
using Common.Caching.Synchronization;
using Common.Caching;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    public class PMOutboxViewModel : ViewModelSearchable<OutboxItem>
    {
        Outbox<WorkOrderAction> workOrderOutbox;
        Outbox<HelpDeskAction> helpDeskOutbox;

        Command refreshListCommand;
        public Command RefreshListCommand
        {
            get
            {
                // Created lazily on first read, and its can-execute always returns true.
                return this.refreshListCommand ?? (this.refreshListCommand = new Xamarin.Forms.Command(this.ExecutePullToRefresh, () => { return true; }));
            }
        }

        public PMOutboxViewModel() : base()
        {
            PageTitle = L.T("Outbox");

            workOrderOutbox = Outbox<WorkOrderAction>.Instance;
            helpDeskOutbox = Outbox<HelpDeskAction>.Instance;
            workOrderOutbox.Changed += WorkOrderOutbox_Changed;
            helpDeskOutbox.Changed += HelpDeskOutbox_Changed;

            UpdateList();
            UpdateStatus();
        }

        public void Dispose()
        {
            if (workOrderOutbox != null)
            {
                workOrderOutbox.Changed -= WorkOrderOutbox_Changed;
            }

            if (helpDeskOutbox != null)
            {
                helpDeskOutbox.Changed -= HelpDeskOutbox_Changed;
            }
        }

        void HelpDeskOutbox_Changed(object sender, HelpDeskAction e)
        {
            UpdateList();
            UpdateStatus();
        }

        void WorkOrderOutbox_Changed(object sender, WorkOrderAction e)
        {
            UpdateList();
            UpdateStatus();
        }

        /// <summary>
        /// Clears IsBusy and replaces Items with a new collection: work-order actions are added
        /// first, then help-desk actions, each mapped through the matching FromAction overload.
        /// </summary>
        void UpdateList()
        {
            IsBusy = false;
            var workOrders = workOrderOutbox.GetAllActions().Select(x => OutboxItem.FromAction(x));
            var helpDesk = helpDeskOutbox.GetAllActions().Select(x => OutboxItem.FromAction(x));

            var list = new List<OutboxItem>();
            list.AddRange(workOrders);
            list.AddRange(helpDesk);

            Items = new ObservableCollection<OutboxItem>(list);
        }

        void UpdateStatus()
        {
            this.UpdateNoDataWithDefaultBehaviour(this.workOrderOutbox, L.T("The outbox is empty"));
        }

        private void ExecutePullToRefresh()
        {
            this.IsPullingToRefresh = true;
            this.Update();
        }

        /// <summary>
        /// Fires both outboxes with true, rebuilds the list straight away and ends the refresh
        /// indicator; any change the fire causes arrives through the Changed handlers, which
        /// rebuild again.
        /// </summary>
        private void Update()
        {
            workOrderOutbox.Fire(true);
            helpDeskOutbox.Fire(true);
            this.UpdateList();
            this.IsPullingToRefresh = false;
        }

        /// <summary>
        /// A null item never matches; otherwise the search words are checked against Name and
        /// Detail.
        /// </summary>
        protected override bool IncludeItem(string searchString, OutboxItem item)
        {
            if (item == null)
                return false;

            return CalbedexUtil.ContainsWords(searchString, new string[] { item.Name, item.Detail });
        }

        /// <summary>
        /// Sorting uses Name, which is either the title or the "(no title)" placeholder.
        /// </summary>
        protected override string GetOrderByString(OutboxItem item)
        {
            return item.Name;
        }
    }

    /// <summary>
    /// A flattened display row for one queued action, in which Detail carries the action's error
    /// message.
    /// </summary>
    public class OutboxItem
    {
        public int MasterID { get; set; }

        public string Name { get; set; }

        public string Detail { get; set; }

        /// <summary>
        /// A null or empty work-order name is shown as "(no title)".
        /// </summary>
        public static OutboxItem FromAction(WorkOrderAction action)
        {
            return new OutboxItem
            {
                Name = string.IsNullOrEmpty(action.Data.WorkOrderMobile.Name) ? "(no title)" : action.Data.WorkOrderMobile.Name,
                Detail = action.ErrorMessage
            };
        }

        /// <summary>
        /// The help-desk row takes its title from the topic name, with the same "(no title)"
        /// fallback.
        /// </summary>
        public static OutboxItem FromAction(HelpDeskAction action)
        {
            return new OutboxItem
            {
                Name = string.IsNullOrEmpty(action.Data.HelpDeskMobile.TopicName) ? "(no title)" : action.Data.HelpDeskMobile.TopicName,
                Detail = action.ErrorMessage
            };
        }
    }
}
