/*
 * Collects a note, photos and, where the work order has related help desk tickets, a message to
 * the reporter, then queues a reject-and-close action. GetFormItems decides which entries appear
 * by checking WorkOrder.RelatedHelpDeskMasterIDs and puts them all in one untitled section bound
 * to these properties by name. Persist trims both texts, copies them and the photos onto
 * WorkOrder, then adds a RejectWorkOrderAndClose action to the WorkOrderAction outbox and fires
 * it. IsValid accepts any input.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Models;
using Common.Utilities;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
    public class RejectAndCloseViewModel : PMActionViewModel
    {
        private string comment;
        public string Comment
        {
            get => comment;
            set
            {
                if (comment == value)
                    return;
                comment = value;
                OnPropertyChanged();
            }
        }

        private string messageToReporter;
        public string MessageToReporter
        {
            get => messageToReporter;
            set
            {
                // Equal values return before notifying, so repeated writes of the same text cause
                // no change event.
                if (messageToReporter == value)
                    return;
                messageToReporter = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<DocumentFile> Photos
        {
            get => photos;
            set
            {
                if (photos == value)
                {
                    return;
                }

                photos = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Never null at first, so the photo mapping in Persist works even if the user adds no
        /// photos.
        /// </summary>
        private ObservableCollection<DocumentFile> photos = new ObservableCollection<DocumentFile>();

        public RejectAndCloseViewModel(WorkOrderMobile workOrder)
        {
            WorkOrder = workOrder;
        }

        public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
        {
            var entries = new List<FormEntry>();

            entries.Add(new TextMultiLineFormEntry(this, nameof(Comment))
            {
                Label = Language.Translate("Note"),
                MinimumLines = 1
            });

            // The reporter entry appears only for a non-null, non-empty ID list; a null list or an
            // empty list both hide it.
            if (WorkOrder.RelatedHelpDeskMasterIDs != null && WorkOrder.RelatedHelpDeskMasterIDs.Any())
            {
                // Unlike the note entry, this one sets no MinimumLines.
                entries.Add(
                    new TextMultiLineFormEntry(this, nameof(MessageToReporter))
                    {
                        Label = Language.Translate("Message to reporter")
                    });
            }

            // The photo entry comes last, after the optional reporter message, so the order is
            // note, message, photos.
            entries.Add(new PhotoFormEntry(page, this, nameof(Photos)));

            var result = new List<FormSection>();

            result.Add(new FormSection
            {
                Title = "",
                Children = entries
            });

            return result;
        }

        protected override void Persist()
        {
            WorkOrder.CompletionMessage = Comment?.Trim();
            // Written whether or not the entry was shown; if the user never saw it, the value is
            // whatever the property held, null at first.
            WorkOrder.MessageToReporter = MessageToReporter?.Trim();
            WorkOrder.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();

            // Built only after the note, message and photos are on the work order.
            var woAction = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.RejectWorkOrderAndClose);
            Outbox<WorkOrderAction>.Instance.AddAction(woAction);
            Outbox<WorkOrderAction>.Instance.Fire(false);
        }

        protected override bool IsValid(List<string> missingFields)
        {
            return true;
        }
    }
}
