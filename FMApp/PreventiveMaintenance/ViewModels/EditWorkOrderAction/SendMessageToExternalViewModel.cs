/*
 * Collects a message and optional photos for an external party on a work order, requires the
 * message to contain non-blank text, and queues a send-to-external action. The form entries bind
 * to MessageToExternal and Photos by property name. Persist writes the trimmed message and the
 * photo bytes onto the constructor's WorkOrder, then adds the action to the work-order outbox and
 * fires it.
 */
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.Common.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
	public class SendMessageToExternalViewModel : PMActionViewModel
	{
		#region New properties

		private string _messageToExternal;
		public string MessageToExternal
		{
			get => _messageToExternal;
			set
			{
				// Ordinal comparison skips notification only for an identical string. A change in
				// letter case still counts as a change.
				if (string.Equals(_messageToExternal, value, StringComparison.Ordinal))
					return;

				_messageToExternal = value;
				OnPropertyChanged(nameof(MessageToExternal));
			}
		}

		private ObservableCollection<DocumentFile> _photos = new ObservableCollection<DocumentFile>();

		public ObservableCollection<DocumentFile> Photos
		{
			get => _photos;
			set
			{
				// This is a reference comparison, so only reassigning the same collection instance
				// is ignored.
				if (Equals(_photos, value))
					return;

				_photos = value;
				OnPropertyChanged(nameof(Photos));
			}
		}
		#endregion

		public SendMessageToExternalViewModel(WorkOrderMobile workOrder)
			: base()
		{
			WorkOrder = workOrder;
		}

		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			var allSections = new List<FormSection>();

			allSections.Add(new FormSection
			{
				Title = "",
				Children = new List<FormEntry>
				{
					new TextMultiLineFormEntry(this, nameof(MessageToExternal), "")
					{
						Label = Language.Translate("Message to external"),
						MinimumLines = 3,
						IsRequired = true
					},
					new PhotoFormEntry(page, this, nameof(Photos))
				}
			});

			return allSections;
		}

		protected override void Persist()
		{
			WorkOrder.MessageToExternal = MessageToExternal?.Trim();
			// Photos are sent as raw file bytes. An empty collection produces an empty list that
			// replaces the work order's existing photos.
			WorkOrder.Photos = Photos.Select(x => new MobilePhoto()
			{
				Data = x.FileBytes
			}).ToList();

			var sendAction = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.SendMessageToExternal);
			Outbox<WorkOrderAction>.Instance.AddAction(sendAction);
			// Fire runs after AddAction, so the new action is already in the outbox.
			Outbox<WorkOrderAction>.Instance.Fire();
		}

		protected override bool IsValid(List<string> missingFields)
		{
			if (string.IsNullOrWhiteSpace(MessageToExternal))
			{
				// iOS lists the missing field by its translated name. Other platforms only get a
				// property change for MessageToExternal, and the list stays unchanged.
				if (Device.RuntimePlatform == Device.iOS)
				{
					missingFields.Add(Language.Translate("Message"));
				}
				else
				{
					OnPropertyChanged(nameof(MessageToExternal));
				}
				return false;
			}

			return true;
		}
	}
}
