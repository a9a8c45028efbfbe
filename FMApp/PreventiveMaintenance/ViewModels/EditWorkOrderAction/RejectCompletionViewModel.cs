/*
 * Gathers an optional note and photos for rejecting the completion of a work order and queues that
 * rejection. The form is one untitled section with a note entry and a photo entry bound by
 * property name to Comment and Photos. Persist puts the trimmed note and the mapped photos on
 * WorkOrder, then creates a RejectWorkOrderCompletion action, adds it to the WorkOrderAction
 * outbox and fires it. IsValid returns true without touching missingFields, so no field is
 * required.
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
    public class RejectCompletionViewModel : PMActionViewModel
    {
        private string comment;
        public string Comment
        {
            get => comment;
            set
            {
                // Skipping the assignment when the text is unchanged avoids a redundant change
                // notification.
                if (comment == value)
                    return;
                comment = value;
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
        /// Created empty so Persist never maps a null collection; with no photos, WorkOrder.Photos
        /// is set to an empty list.
        /// </summary>
        private ObservableCollection<DocumentFile> photos = new ObservableCollection<DocumentFile>();

        public RejectCompletionViewModel(WorkOrderMobile workOrder)
        {
            WorkOrder = workOrder;
        }

        public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
        {
            var result = new List<FormSection>();

            result.Add(new FormSection
            {
                Title = "",
                Children = new List<FormEntry>
                {
                    new TextMultiLineFormEntry(this, nameof(Comment))
                    {
                        Label = Language.Translate("Note"),
                        MinimumLines = 1
                    },
                    new PhotoFormEntry(page, this, nameof(Photos))
                }
            });

            return result;
        }

        protected override void Persist()
        {
            // Null stays null through ?.; otherwise surrounding spaces are removed, so " ok"
            // becomes "ok".
            WorkOrder.CompletionMessage = Comment?.Trim();
            // Each DocumentFile keeps only its bytes in the new MobilePhoto, and the list replaces
            // any photos already on the work order.
            WorkOrder.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();
            
            var woAction = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.RejectWorkOrderCompletion);
            Outbox<WorkOrderAction>.Instance.AddAction(woAction);
            Outbox<WorkOrderAction>.Instance.Fire(false);
        }

        protected override bool IsValid(List<string> missingFields)
        {
            return true;
        }
    }
}
