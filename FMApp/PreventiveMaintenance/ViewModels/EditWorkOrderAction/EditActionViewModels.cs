/*
 * Four view models drive the forms for work order actions. Each one builds the form sections that
 * an EditWorkOrderActionPage shows and keeps the entered values in properties that raise change
 * notifications. IsValid checks those values, and Persist copies them into an action that is
 * queued in the shared Outbox, which is then fired. Time accounts and employees are picked on a
 * pushed SelectItemPage whose events write the chosen item back and pop the page. Form entries
 * bind to properties by name through nameof, so a renamed property must keep its setter raising
 * OnPropertyChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;


namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
	/// <summary>
	/// Collects a completion note, time spent, a time account and photos, and sends them as an
	/// AcceptCompletion action on the work order.
	/// </summary>
	public class AcceptCompletionViewModel : PMActionViewModel
	{
		/// <summary>
		/// -1 means no time has been entered yet; IsValid treats any value of 0 or less as missing
		/// when time registration is required.
		/// </summary>
		private int _minutesRegistered = -1;
		private string _comment;
		private string _timeAccountName;
		/// <summary>
		/// Stays 0 until an account is picked on the selection page, and Persist sends whatever
		/// value it holds.
		/// </summary>
		private int _timeAccountMasterID = 0;
		/// <summary>
		/// Starts as an empty collection, so the Select in Persist has a collection to run over
		/// unless Photos is replaced with null.
		/// </summary>
		private ObservableCollection<DocumentFile> _photos = new ObservableCollection<DocumentFile>();

		public string Comment
		{
			get => _comment;
			set
			{
				// The ordinal comparison means only an exact text change raises a notification;
				// null to null counts as no change.
				if (string.Equals(_comment, value, StringComparison.Ordinal))
					return;
				_comment = value;
				OnPropertyChanged();
			}
		}

		public int MinutesRegistered
		{
			get => _minutesRegistered;
			set
			{
				if (_minutesRegistered == value)
					return;
				_minutesRegistered = value;
				OnPropertyChanged();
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
				OnPropertyChanged();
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
				OnPropertyChanged();
			}
		}

		public ObservableCollection<DocumentFile> Photos
		{
			get => _photos;
			set
			{
				// ObservableCollection compares by reference here, so assigning the same instance
				// raises nothing, and items added inside the collection are not reported by this
				// setter.
				if (Equals(_photos, value))
					return;
				_photos = value;
				OnPropertyChanged();
			}
		}

		public AcceptCompletionViewModel(FM.Service.WorkOrderMobile workOrder)
		{
			this.WorkOrder = workOrder;
		}

		/// <summary>
		/// Builds one untitled section with the note, time account picker, duration and photo
		/// entries. Whether time is required is read from the user settings each time the form is
		/// built.
		/// </summary>
		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			var items = new List<FormSection>();
			items.Add(new FormSection
			{
				Title = "",
				Children = new List<FormEntry>{
					new TextMultiLineFormEntry(this, nameof(Comment), "")
					{
						Label = Language.Translate("Note"),
						MinimumLines = 1
					},
					new NavigateFormEntry(this, nameof(TimeAccountName), null, null)
					{
						Label = Language.Translate("Time account"),
						Orientation = NavigateFormEntry.CellOrientation.Vertical,
						Clicked = () =>
						{
							TimeAccount_Tapped();
						}
					},
					new TimeDurationFormEntry(this, nameof(MinutesRegistered), null)
					{
						Label = L.T("Time spent"),
						IsRequired = UserCache.Instance.Settings.TimeRegistrationRequired
					},
					new PhotoFormEntry(page, this, nameof(Photos))
				}
			});

			return items;
		}

		/// <summary>
		/// Loads the time accounts from the service and wraps each one in a ListItem whose Data is
		/// the account itself, so AccountSelected can cast it back. If the load throws, the
		/// exception is caught and no page is shown.
		/// </summary>
		private async void TimeAccount_Tapped()
		{
			try
			{
				var timeAccounts = await WS.S.GetTimeAccountMobilesAsync();
				var page = new SelectItemPage(L.T("Select time account"), timeAccounts.Select(t => new ListItem { Data = t, Name = t.Name }).ToList());
				// Both handlers are attached before navigation, so either outcome returns the user
				// to this form.
				page.Cancelled += AccountCancelled;
				page.ItemSelected += AccountSelected;
				this.NavigateToPage(page);
			}
			catch (Exception exc)
			{
			}
		}

		private void AccountCancelled(object sender, EventArgs e)
		{
			var page = sender as SelectItemPage;
			// Detaches ItemSelected from the selection page before popping it.
			page.ItemSelected -= AccountSelected;
			PopPage();
		}

		private void AccountSelected(object sender, ListItem e)
		{
			var page = sender as SelectItemPage;
			page.ItemSelected -= AccountSelected;

			// A null item, or one without Data, leaves the current account as it is, but the page
			// is still popped.
			if (e?.Data != null)
			{
				TimeAccountName = (e.Data as TimeAccountMobile).Name;
				TimeAccountMasterID = (e.Data as TimeAccountMobile).MasterID;
			}

			PopPage();
		}

		/// <summary>
		/// Copies the form values onto WorkOrder before the action is built from it. The note is
		/// trimmed, and a null note stays null. Each photo is sent as a MobilePhoto that carries
		/// only its file bytes.
		/// </summary>
		protected override void Persist()
		{
			WorkOrder.MinutesRegistered = MinutesRegistered;
			WorkOrder.TimeAccountName = TimeAccountName;
			WorkOrder.TimeAccountMasterID = TimeAccountMasterID;
			WorkOrder.CompletionMessage = Comment?.Trim();
			WorkOrder.Photos = Photos.Select(x => new FM.Service.MobilePhoto { Data = x.FileBytes }).ToList();
			FM.PreventiveMaintenance.Caching.WorkOrderAction action = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.AcceptCompletion);
			// The action is queued first, so it is already in the outbox when Fire runs.
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.AddAction(action);
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.Fire();
		}

		protected override bool IsValid(List<string> missingFields)
		{

			// With the default of -1 minutes and the setting switched on, "Time spent" is added to
			// missingFields.
			if (MinutesRegistered <= 0 && UserCache.Instance.Settings.TimeRegistrationRequired)
				missingFields.Add(Language.Translate("Time spent"));

			return true;
		}
	}

	/// <summary>
	/// Collects a note, an internal flag and photos, and sends them as an AddNote action.
	/// </summary>
	public class AddNoteViewModel : PMActionViewModel
	{
		private string _comment;
		/// <summary>
		/// Defaults to false, so a note is not internal unless the switch is turned on.
		/// </summary>
		private bool _commentMarkedInternal;
		private ObservableCollection<DocumentFile> _photos = new ObservableCollection<DocumentFile>();

		public string Comment
		{
			get => _comment;
			set
			{
				if (string.Equals(_comment, value, StringComparison.Ordinal))
					return;
				_comment = value;
				OnPropertyChanged();
			}
		}

		public bool CommentMarkedInternal
		{
			get => _commentMarkedInternal;
			set
			{
				if (_commentMarkedInternal == value)
					return;
				_commentMarkedInternal = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<DocumentFile> Photos
		{
			get => _photos;
			set
			{
				if (Equals(_photos, value))
					return;
				_photos = value;
				OnPropertyChanged();
			}
		}

		public AddNoteViewModel(FM.Service.WorkOrderMobile workOrder)
		{
			this.WorkOrder = workOrder;
		}

		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			var items = new List<FormSection>();
			items.Add(new FormSection
			{
				Title = "",
				Children = new List<FormEntry>{
					new TextMultiLineFormEntry(this, nameof(Comment), "")
					{
						Label = Language.Translate("Note"),
						MinimumLines = 1
					},
					new BoolFormEntry(this, nameof(CommentMarkedInternal), null)
					{
						Label = Language.Translate("Note marked internal"),
					},
					new PhotoFormEntry(page, this, nameof(Photos))
				}
			});

			return items;
		}

		protected override void Persist()
		{
			// The note goes into CompletionMessage, the same work order field that the other
			// actions fill with their note.
			WorkOrder.CompletionMessage = Comment?.Trim();
			WorkOrder.CommentMarkedInternal = CommentMarkedInternal;
			WorkOrder.Photos = Photos.Select(x => new FM.Service.MobilePhoto { Data = x.FileBytes }).ToList();

			FM.PreventiveMaintenance.Caching.WorkOrderAction action = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.AddNote);
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.AddAction(action);
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.Fire();
		}

		/// <summary>
		/// Any input is accepted, including an empty note with no photos.
		/// </summary>
		protected override bool IsValid(List<string> missingFields)
		{
			return true;
		}
	}

	/// <summary>
	/// Records a time consumption entry made of minutes, a time account and a description, and
	/// queues it against the work order.
	/// </summary>
	public class AddTimeConsumptionViewModel : PMActionViewModel
	{
		private string _comment;
		private string _timeAccountName;
		private int _timeAccountMasterID = 0;
		/// <summary>
		/// -1 means no duration yet; the constructor replaces it only when the work order already
		/// has minutes.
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
				OnPropertyChanged();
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
				OnPropertyChanged();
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
				OnPropertyChanged();
			}
		}

		public int MinutesRegistered
		{
			get => _minutesRegistered;
			set
			{
				if (_minutesRegistered == value)
					return;
				_minutesRegistered = value;
				OnPropertyChanged();
			}
		}

		public AddTimeConsumptionViewModel(FM.Service.WorkOrderMobile workOrder)
		{
			WorkOrder = workOrder;
			// For example, a work order with 45 minutes fills in 45, while 0 keeps -1 so the form
			// starts without a duration.
			if (workOrder.MinutesRegistered > 0)
				MinutesRegistered = workOrder.MinutesRegistered;

			// This runs without being awaited, so the default account can arrive after the form is
			// built; the bound entries then update through OnPropertyChanged.
			LoadDefaultTimeAccounts();
		}

		/// <summary>
		/// Asks the service for this work order's default time account ID, then loads every account
		/// and looks the ID up by MasterID. A failure at either step, or a negative ID, leaves the
		/// account fields untouched.
		/// </summary>
		private async void LoadDefaultTimeAccounts()
		{
			int defaultTimeAccountMasterID = -1;
			try
			{
				defaultTimeAccountMasterID = await WS.S.GetDefaultTimeAccountMobileMasterIDAsync(WorkOrder.MasterID);
			}
			catch (Exception)
			{
				// do nothing
			}

			// The starting value of -1 also covers a failed call. An ID of 0 passes this check and
			// goes on to the lookup.
			if (defaultTimeAccountMasterID < 0)
				return;

			List<TimeAccountMobile> timeAccountMobiles = new List<TimeAccountMobile>();
			try
			{
				timeAccountMobiles = await WS.S.GetTimeAccountMobilesAsync();
			}
			catch (Exception)
			{
				// do nothing
			}

			// For example, a default ID of 12 with accounts 7 and 12 selects account 12. If the
			// list failed to load, it is empty and nothing matches.
			var defaultTimeAccount = timeAccountMobiles.Where(x => x.MasterID == defaultTimeAccountMasterID).FirstOrDefault();
			if (defaultTimeAccount == null)
				return;
			TimeAccountName = defaultTimeAccount.Name;
			TimeAccountMasterID = defaultTimeAccount.MasterID;
		}

		/// <summary>
		/// Unlike the completion form, time spent is always marked required here, whatever the user
		/// settings say.
		/// </summary>
		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			var items = new List<FormSection>();
			items.Add(new FormSection
			{
				Title = "",
				Children = new List<FormEntry>{
					new NavigateFormEntry(this, nameof(TimeAccountName), null, null)
					{
						Label = Language.Translate("Time account"),
						Orientation = NavigateFormEntry.CellOrientation.Vertical,
						Clicked = () =>
						{
							TimeAccount_Tapped();
						}
					},
					new TimeDurationFormEntry(this, nameof(MinutesRegistered), null) { Label = L.T("Time spent"), IsRequired = true },
					new TextMultiLineFormEntry(this, nameof(Comment), "")
					{
						Label = Language.Translate("Description"),
						MinimumLines = 1
					}
				}
			});

			return items;
		}

		private async void TimeAccount_Tapped()
		{
			try
			{
				var timeAccounts = await WS.S.GetTimeAccountMobilesAsync();
				var page = new SelectItemPage(L.T("Select time account"), timeAccounts.Select(t => new ListItem { Data = t, Name = t.Name }).ToList());
				page.Cancelled += AccountCancelled;
				page.ItemSelected += AccountSelected;
				this.NavigateToPage(page);
			}
			catch (Exception exc)
			{
			}
		}


		private void AccountCancelled(object sender, EventArgs e)
		{
			var page = sender as SelectItemPage;
			page.ItemSelected -= AccountSelected;
			PopPage();
		}

		private void AccountSelected(object sender, ListItem e)
		{
			var page = sender as SelectItemPage;
			page.ItemSelected -= AccountSelected;

			if (e?.Data != null)
			{
				TimeAccountName = (e.Data as TimeAccountMobile).Name;
				TimeAccountMasterID = (e.Data as TimeAccountMobile).MasterID;
			}

			PopPage();
		}

		protected override void Persist()
		{
			// Nothing is queued unless ValidateForm succeeds.
			if (ValidateForm())
			{
				// Amount is the number of minutes. The work order itself is not changed; the entry
				// travels in the action through the constructor overload that takes a time
				// consumption.
				var timeConsumption = new TimeConsumptionMobile
				{
					Amount = MinutesRegistered,
					Description = Comment?.Trim(),
					WorkOrderMasterID = WorkOrder.MasterID,
					TimeAccountMasterID = TimeAccountMasterID,
					TimeAccountName = TimeAccountName
				};

				FM.PreventiveMaintenance.Caching.WorkOrderAction action = new WorkOrderAction(WorkOrder, timeConsumption);
				global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.AddAction(action);
				global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.Fire();
			}
		}

		protected override bool IsValid(List<string> missingFields)
		{
			// The checks stop at the first missing field. For example, -1 minutes with time
			// required returns false and lists only "Time spent", even if the account is missing
			// too.
			if (MinutesRegistered <= 0 && UserCache.Instance.Settings.TimeRegistrationRequired)
			{
				missingFields.Add(Language.Translate("Time spent"));
				return false;
			}

			// The account counts as missing by its name, not by its ID.
			if (string.IsNullOrEmpty(TimeAccountName) && UserCache.Instance.Settings.IsTimeAccountRequired)
			{
				missingFields.Add(Language.Translate("Time account"));
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Picks an employee from the cached company staff, adds an optional note and photos, and sends
	/// an AssignToEmployee action.
	/// </summary>
	public class AssignToEmployeeViewModel : PMActionViewModel
	{
		/// <summary>
		/// This is a plain field that only EmployeeSelected sets, so the change to EmployeeName has
		/// to be raised by hand.
		/// </summary>
		public CompanyUserMobile Employee;
		/// <summary>
		/// Returns an empty string when no employee is chosen, so the bound cell shows blank.
		/// </summary>
		public string EmployeeName => Employee?.Name ?? "";

		private string _comment;
		public string Comment
		{
			get => _comment;
			set
			{
				if (string.Equals(_comment, value, StringComparison.Ordinal))
					return;
				_comment = value;
				OnPropertyChanged();
			}
		}

		private ObservableCollection<DocumentFile> _photos = new ObservableCollection<DocumentFile>();
		public ObservableCollection<DocumentFile> Photos
		{
			get => _photos;
			set
			{
				if (Equals(_photos, value))
					return;
				_photos = value;
				OnPropertyChanged();
			}
		}

		public AssignToEmployeeViewModel(FM.Service.WorkOrderMobile workOrder)
		{
			this.WorkOrder = workOrder;
		}

		public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
		{
			var items = new List<FormSection>();
			items.Add(new FormSection
			{
				Title = "",
				Children = new List<FormEntry>{
					new NavigateFormEntry(this, nameof(EmployeeName), null, null)
					{
						Label = L.T("Employee"),
						Orientation = NavigateFormEntry.CellOrientation.Vertical,
						Clicked = Employee_Tapped
					},
					new TextMultiLineFormEntry(this, nameof(Comment), "")
					{
						Label = Language.Translate("Note"),
						MinimumLines = 1
					},
					new PhotoFormEntry(page, this, nameof(Photos))
				}
			});

			return items;
		}

		private void Employee_Tapped()
		{
			// Builds the list from the cached employees of the user's own company, with ID set to
			// MasterID and Detail set to Email, sorted by name; no service call is made.
			var employees = new SelectItemPage(L.T("Select employee"), UserCache.Instance.OrganisationCache.OwnCompanyEmployees.Select(x => new ListItem { ID = x.MasterID, Name = x.Name, Detail = x.Email }).OrderBy(x => x.Name).ToList());
			employees.ItemSelected += EmployeeSelected;
			NavigateToPage(employees);
		}

		private void EmployeeSelected(object sender, ListItem e)
		{
			// The page is popped before the item is checked, so a null selection still returns to
			// the form and keeps the earlier employee.
			PopPage();
			if (e == null)
				return;


			// Rebuilds a minimal user from the list item: Name, Detail as Email, and ID as
			// MasterID.
			Employee = new CompanyUserMobile()
			{
				Name = e.Name,
				Email = e.Detail,
				MasterID = e.ID
			};
			// Employee is a field, so without this call the cell would keep showing the old name.
			OnPropertyChanged(nameof(EmployeeName));
		}

		protected override void Persist()
		{
			// Needs Employee to be set; IsValid reports the employee as missing while it is null.
			WorkOrder.AssignedCompanyUserMasterID = Employee.MasterID;
			WorkOrder.CompletionMessage = Comment?.Trim();
			WorkOrder.Photos = Photos.Select(x => new FM.Service.MobilePhoto { Data = x.FileBytes }).ToList();
			FM.PreventiveMaintenance.Caching.WorkOrderAction action = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.AssignToEmployee);

			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.AddAction(action);
			global::Common.Caching.Synchronization.Outbox<WorkOrderAction>.Instance.Fire();
		}

		protected override bool IsValid(List<string> missingFields)
		{
			if (Employee == null)
				missingFields.Add(Language.Translate("Employee"));
			// The result depends on every entry in the list, including any that were already there
			// when it was passed in.
			return missingFields.Count == 0;
		}
	}
}
