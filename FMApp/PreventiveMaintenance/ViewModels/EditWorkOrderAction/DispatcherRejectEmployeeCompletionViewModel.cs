/*
 * Gathers a note and photos from a dispatcher who rejects an employee's completion of a work
 * order, and builds a one-section form for them. Persist trims the note and copies it, together
 * with the photos' bytes, onto WorkOrder. It then queues a DispatcherRejectEmployeeCompletion
 * action in the shared outbox and calls Fire. No field is required.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
	public class DispatcherRejectEmployeeCompletionViewModel : PMActionViewModel
	{
		private string _comment;

		public string Comment
		{
			get => _comment;
			set
			{
				if (string.Equals(_comment, value, System.StringComparison.Ordinal))
					return;

				_comment = value;
				OnPropertyChanged(nameof(Comment));
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<DocumentFile> Photos
		{
			get => _photos;
			set
			{
				if (Equals(_photos, value))
					return;

				_photos = value;
				OnPropertyChanged(nameof(Photos));
			}
		}

		private System.Collections.ObjectModel.ObservableCollection<DocumentFile> _photos = new System.Collections.ObjectModel.ObservableCollection<DocumentFile>();

		public DispatcherRejectEmployeeCompletionViewModel(WorkOrderMobile workOrder)
		{
			// There are no message or time-account fields here, so the constructor only stores the
			// work order.
			WorkOrder = workOrder;
		}

		/// <summary>
		/// No add-reporting section is built, and SetupAddReportingFooter is not called.
		/// </summary>
		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
            var sections = new List<FormSection>();

            sections.Add(new FormSection
            {
                Title = "",

                Children = new List<FormEntry>
                {
                    new TextMultiLineFormEntry(this, nameof(Comment))
					{
						Label = $"{"Note".Translate()}",
						MinimumLines = 1,
					},
					new PhotoFormEntry(page, this, nameof(Photos))
                }
            });

			return sections;
		}

		protected override void Persist()
		{
			// A null note stays null. Otherwise it is trimmed and stored in CompletionMessage, the
			// same field the completion actions use.
			WorkOrder.CompletionMessage = Comment?.Trim();
			WorkOrder.Photos = Photos.Select(x => new MobilePhoto
			{
				Data = x.FileBytes
			}).ToList();

			var action = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.DispatcherRejectEmployeeCompletion);
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.AddAction(action);
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.Fire();
		}

		protected override bool IsValid(List<string> missingFields)
		{
            // Always valid: an empty note with no photos still passes and leaves missingFields
            // untouched.
            return true;
        }
	}
}
