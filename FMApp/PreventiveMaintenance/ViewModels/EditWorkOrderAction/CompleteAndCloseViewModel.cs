/*
 * Closes a work order in one step and builds the form for it on EditWorkOrderActionPage. The form
 * holds a note, a time account, the minutes spent, photos and optional messages to the reporter or
 * supplier. The constructor decides from the work order which message fields apply. It also starts
 * a lookup of the default time account without awaiting it, so the account's name and ID may
 * arrive after the form is built; change notifications from the setters then refresh the bound
 * entries. Choosing another account goes through a pushed SelectItemPage, whose handlers write the
 * choice back. Persist copies the values onto WorkOrder and queues a complete-and-close action in
 * the shared outbox, while IsValid reports required fields that are still empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.Views;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
	public class CompleteAndCloseViewModel : PMActionViewModel
	{
		private string _comment;
		private string _timeAccountName;
		private int _timeAccountMasterID;
		private bool _showMessageToReporter;
		private bool _showMessageToSupplier;
		public string _messageToReporter;
		private string _messageToSupplier;
		/// <summary>
		/// Starts at -1. IsValid counts any value of 0 or less as no time entered, so both -1 and 0
		/// fail when time registration is required.
		/// </summary>
		private int _minutesRegistered = -1;

		public string Comment
		{
			get => _comment;
			set
			{
				if (string.Equals(_comment, value, StringComparison.Ordinal))
					return;

				_comment = value;
				OnPropertyChanged(nameof(Comment));
			}
		}

		public int MinutesRegistered
		{
			get { return _minutesRegistered; }
			set
			{
				if (_minutesRegistered == value)
					return;

				_minutesRegistered = value;
				OnPropertyChanged(nameof(MinutesRegistered));
			}
		}

		public string TimeAccountName
		{
			get => _timeAccountName;
			set
			{
				if (string.Equals(_timeAccountName, value, StringComparison.Ordinal))
					return;

				_timeAccountName = value;
				OnPropertyChanged(nameof(TimeAccountName));
			}
		}

		public int TimeAccountMasterID
		{
			get => _timeAccountMasterID;
			set
			{
				if (_timeAccountMasterID == value)
					return;

				_timeAccountMasterID = value;
				OnPropertyChanged(nameof(TimeAccountMasterID));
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

		public bool ShowMessageToReporter
		{
			get => _showMessageToReporter;
			set
			{
				if (_showMessageToReporter == value)
					return;

				_showMessageToReporter = value;
				OnPropertyChanged(nameof(ShowMessageToReporter));
			}
		}

		public bool ShowMessageToSupplier
		{
			get => _showMessageToSupplier;
			set
			{
				if (_showMessageToSupplier == value)
					return;

				_showMessageToSupplier = value;
				OnPropertyChanged(nameof(ShowMessageToSupplier));
			}
		}

		public string MessageToReporter
		{
			get => _messageToReporter;
			set
			{
				if (string.Equals(_messageToReporter, value, StringComparison.Ordinal))
					return;

				_messageToReporter = value;
				OnPropertyChanged(nameof(MessageToReporter));

				// Unlike the other fields, which reach WorkOrder only in Persist, the reporter
				// message is copied onto the work order on every change.
				WorkOrder.MessageToReporter = value;
			}
		}

		public string MessageToSupplier
		{
			get => _messageToSupplier;
			set
			{
				if (string.Equals(_messageToSupplier, value, StringComparison.Ordinal))
					return;

				_messageToSupplier = value;
				OnPropertyChanged(nameof(MessageToSupplier));

				// The supplier message is also pushed straight onto the work order, into
				// MessageToExternal, as soon as it changes.
				WorkOrder.MessageToExternal = value;
			}
		}

		public CompleteAndCloseViewModel(WorkOrderMobile workOrder)
		{
			WorkOrder = workOrder;
			// A null list counts the same as an empty one, so the reporter message is offered only
			// when at least one related help desk ID exists.
			ShowMessageToReporter = workOrder.RelatedHelpDeskMasterIDs != null &&
			                        workOrder.RelatedHelpDeskMasterIDs.Count > 0;

			// The supplier message is offered only when an assigned company's master ID is
			// positive.
			ShowMessageToSupplier = workOrder.AssignedCompanyMasterID > 0;

			// Not awaited (async void), so the constructor returns before the default account is
			// known. The properties are set later, and their change notifications update the form.
			LoadDefaultTimeAccounts();
		}

		/// <summary>
		/// Makes two service calls in sequence: first the default account ID for this work order,
		/// then the full account list to find that account's name. Any exception from either call
		/// is swallowed. That leaves the ID at -1 or the list empty, so the method returns early
		/// with both properties unchanged. Example: a default ID of 12 with an account of MasterID
		/// 12 in the list sets its name and 12; if 12 is absent from the list, nothing is set.
		/// </summary>
		private async void LoadDefaultTimeAccounts()
		{
			var defaultTimeAccountMasterID = -1;
			try
			{
				defaultTimeAccountMasterID = await WS.S.GetDefaultTimeAccountMobileMasterIDAsync(WorkOrder.MasterID);
			}
			catch (Exception)
			{
			}

			if (defaultTimeAccountMasterID < 0)
			{
				return;
			}

			var items = new List<FM.Service.TimeAccountMobile>();
			try
			{
				items = await WS.S.GetTimeAccountMobilesAsync();
			}
			catch (Exception)
			{
			}

			var defaultTimeAccount =
				items.Where(x => x.MasterID == defaultTimeAccountMasterID).FirstOrDefault();

			if (defaultTimeAccount == null)
			{
				return;
			}

			TimeAccountName = defaultTimeAccount.Name;
			TimeAccountMasterID = defaultTimeAccount.MasterID;
		}

		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			SetupAddReportingFooter();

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
					new NavigateFormEntry(this, nameof(TimeAccountName))
					{
						Label = $"{"Time account".Translate()}",
						Orientation = NavigateFormEntry.CellOrientation.Horizontal,
						Clicked = () =>
						{
							TimeAccount_Tapped();
						}
					},
					new TimeDurationFormEntry(this, nameof(MinutesRegistered))
					{
						Label = $"{L.T("Time spent")}",
						IsRequired = UserCache.Instance.Settings.TimeRegistrationRequired
					},
					new PhotoFormEntry(page, this, nameof(Photos))
				}
			});

			// The message section appears only if at least one of the two messages applies. Each
			// entry is also given the name of its own Show property.
			if (ShowMessageToReporter || ShowMessageToSupplier)
			{
				sections.Add(new FormSection
				{
					Title = "",

					Children = new List<FormEntry>
					{
						new TextMultiLineFormEntry(this, nameof(MessageToReporter), nameof(ShowMessageToReporter))
						{
							Label = $"{"Message to reporter".Translate()}",
							MinimumLines = 3,
						},
						new TextMultiLineFormEntry(this, nameof(MessageToSupplier), nameof(ShowMessageToSupplier))
						{
							Label = $"{"Message to supplier".Translate()}",
							MinimumLines = 3,
						}
					}
				});
			}

			// Read after SetupAddReportingFooter has run at the start of this method.
			if (IncludeAddReporting)
			{
				sections.Add(new FormSection
				{
					Title = CompletionLabelText,

					Children = new List<FormEntry>
					{
						new NavigateFormEntry(this, nameof(AddReportingProperty))
						{
							Label = CompletionButtonText,
							Image = "Plus.png",
							ImageTintColor = CalbedexUtil.CalbedexDarkGreenColor,
							LabelColor = CalbedexUtil.CalbedexDarkGreenColor,
							CellAccessory = AccessoryType.DisclosureIndicator,
							Clicked = AddReporting
						}
					}
				});
			}

			return sections;
		}

		/// <summary>
		/// Fetches the accounts again on every tap and wraps each one in a ListItem whose Data
		/// holds the account, which AccountSelected casts back. If the fetch throws, the exception
		/// is swallowed and no page is pushed.
		/// </summary>
		private async void TimeAccount_Tapped()
		{
			try
			{
				var items = await WS.S.GetTimeAccountMobilesAsync();

				var page = new SelectItemPage(L.T("Select time account"), items.Select(t => new ListItem
				{
					Data = t,
					Name = t.Name
				}).ToList());

				page.Cancelled += AccountCancelled;
				page.ItemSelected += AccountSelected;
				NavigateToPage(page);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Cancelling keeps the previous account. The selection handler is detached before the page
		/// is popped.
		/// </summary>
		private void AccountCancelled(object sender, EventArgs e)
		{
			(sender as SelectItemPage).ItemSelected -= AccountSelected;
			
			PopPage();
		}

		private void AccountSelected(object sender, ListItem e)
		{
			(sender as SelectItemPage).ItemSelected -= AccountSelected;

			// An item without Data leaves the current account as it is; the page is popped either
			// way.
			if (e?.Data != null)
			{
				TimeAccountName = (e.Data as TimeAccountMobile).Name;
				TimeAccountMasterID = (e.Data as TimeAccountMobile).MasterID;
			}

			PopPage();
		}

		protected override void Persist()
		{
			// The work order is filled in before it is handed to the action below. Minutes are
			// copied as they stand, so an untouched form sends -1.
			WorkOrder.MinutesRegistered = MinutesRegistered;
			WorkOrder.TimeAccountName = TimeAccountName;
			WorkOrder.TimeAccountMasterID = TimeAccountMasterID;
			// A null note stays null; otherwise surrounding whitespace is removed, for example "
			// done " becomes "done".
			WorkOrder.CompletionMessage = Comment?.Trim();
			// Each photo becomes a MobilePhoto that holds only its file bytes; with no photos the
			// list is empty.
			WorkOrder.Photos = Photos.Select(x => new MobilePhoto
			{
				Data = x.FileBytes
			}).ToList();

			var action = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.CompleteAndClose);
			// The action is queued in the shared outbox, and Fire is then called on the same
			// instance.
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.AddAction(action);
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.Fire();
		}

		protected override bool IsValid(List<string> missingFields)
		{
			// Both checks always run, so one call can add both labels. The time account is checked
			// by its name, not its ID.
			if (MinutesRegistered <= 0 && UserCache.Instance.Settings.TimeRegistrationRequired)
			{
				missingFields.Add("Time spent".Translate());
			}

			if (string.IsNullOrEmpty(TimeAccountName) && UserCache.Instance.Settings.IsTimeAccountRequired)
			{
				missingFields.Add("Time account".Translate());
			}

			// Returns true only if the list is empty afterwards, so entries already in the list
			// passed in also fail validation.
			return missingFields.Count == 0;
		}
	}
}
