/*
 * View model for the work order edit form. It wraps a serialized copy of a WorkOrderMobile and
 * exposes bindable properties whose setters write through to that copy and raise change
 * notifications for dependent display names. The constructor picks a default placement for new
 * orders, then SetMissingData turns the stored master IDs into cached objects (section, user,
 * executor, priority, building, room, asset, lot). Rooms and assets that are not cached yet arrive
 * later through one-shot cache callbacks. Send runs ValidateForm, then either stops for a popup or
 * action page or queues a WorkOrderAction in the outbox. Remembered placement and last used
 * building are shared with other forms through the UserConfig singleton.
 */
using RalsaRo.Geometry2D;
using RalsaRo.Xml;
using FM.Common.Caching;
using FM.Common.Helpers;
using FM.Common.Models;
using FM.PreventiveMaintenance.Caching;
using FM.PreventiveMaintenance.Utilities;
using FM.Rooms.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.ViewModels
{
	public class EditWorkOrderViewModel : ViewModelBase
	{
		/// <summary>
		/// Raised at the end of Send, once the action has been queued in the outbox and fired.
		/// </summary>
		public event EventHandler SendHandler;

		/// <summary>
		/// Raised instead of queueing when a newly chosen external executor with access needs an
		/// order decision; see Send.
		/// </summary>
		public event EventHandler ShowOrderNowPopup;

		/// <summary>
		/// Carries the localized names of every required field ValidateForm found empty.
		/// </summary>
		public event EventHandler<List<string>> MissingFieldsHandler;

		/// <summary>
		/// Carries a two-item list: a localized title followed by a localized message.
		/// </summary>
		public event EventHandler<List<string>> DisplayErrorHandler;

		/// <summary>
		/// Raised when the account amounts do not add up to the expected cost; ValidateForm then
		/// stops without checking other fields.
		/// </summary>
		public event EventHandler AccountsErrorHandler;

		/// <summary>
		/// The copy made in the constructor, not the caller's object; every setter below writes
		/// into it.
		/// </summary>
		public WorkOrderMobile WorkOrder;

		/// <summary>
		/// Until this is true, the EndDate and Duration setters skip their start-date-in-the-past
		/// checks, so initial values bound before the view is ready are accepted.
		/// </summary>
		public bool HasViewInitialized;

		public WorkOrderMobileAction Action = WorkOrderMobileAction.Create;

		/// <summary>
		/// Nullable mirror of the cost: WorkOrder.ExpectedCost holds a plain number, so a cleared
		/// field (null) can only be told apart from zero here.
		/// </summary>
		public double? _ExpectedCost;

		private ObservableCollection<DocumentFile> _Photos = new ObservableCollection<DocumentFile>();

		private Section _Section;

		private SectionUser _SectionUser;

		private WorkOrderPriority _priority;

		/// <summary>
		/// Set when a different executor is assigned; Send reads it to decide whether to raise
		/// ShowOrderNowPopup.
		/// </summary>
		private bool _ExternalExecutorChanged;

		private RPC_Company _ExternalExecutor;

		private MobileContactPerson _Contact;

		private RPC_ServiceAgreement _ServiceAgreement;

		private string _multiAccountName;

		private RPC_Project _Project;

		private Double2? _DrawingPosition;

		private int _DrawingMasterID;

		private int _FloorMasterID;

		private bool _PlaceOnMap;

		private Double2? _MapPosition;

		private Lot _Lot;

		private string _LotName;

		private BuildingInfo _Building;

		private RoomMobile _Room;

		/// <summary>
		/// Starts true and is set false when the building or room had to be fetched because it was
		/// not in the local cache.
		/// </summary>
		private bool _HasPlacementAccess = true;

		private AssetItem _Asset;

		private string _AssetName;

		private string _BIMElementName;

		private string repetition = L.T("Never");

		private string preventivePlanText = L.T("Never");

		public ICommand SendCommand { get; }

		public ObservableCollection<DocumentFile> Photos
		{
			get
			{
				return _Photos;
			}
			set
			{
				if (!Equals(_Photos, value))
				{
					_Photos = value;
					OnPropertyChanged("Photos");
				}
			}
		}

		public string Name
		{
			get
			{
				return WorkOrder.Name;
			}
			set
			{
				// Ordinal comparison, so a change in letter case alone still counts as an edit.
				if (!string.Equals(Name, value, StringComparison.Ordinal))
				{
					WorkOrder.Name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		public string Description
		{
			get
			{
				return WorkOrder.Description;
			}
			set
			{
				if (!string.Equals(Description, value, StringComparison.Ordinal))
				{
					WorkOrder.Description = value;
					OnPropertyChanged("Description");
				}
			}
		}

		public string StatusName => WorkOrderUtilities.StatusToString(WorkOrder.Status);

		public WorkOrderStatusEnum Status
		{
			get
			{
				return WorkOrder.Status;
			}
			set
			{
				if (Status != value)
				{
					WorkOrder.Status = value;
					OnPropertyChanged("Status");
					OnPropertyChanged("StatusName");
				}
			}
		}

		public DateTime EndDate
		{
			// An EndDate with zero ticks counts as unset; the form shows the current time until a
			// date is chosen.
			get
			{
				if (WorkOrder.EndDate.Ticks == 0L)
				{
					return DateTime.Now;
				}
				return WorkOrder.EndDate;
			}
			set
			{
				if (!EqualityComparer<DateTime>.Default.Equals(EndDate, value))
				{
					// The check calls GetStartDate with the duration minus one, or 0 when there is
					// no duration. If the resulting start date is before now, the error is shown
					// and the value is dropped without being stored.
					if (HasViewInitialized && DateTime.Compare(DateTime.Now, GetStartDate(value, Duration.HasValue ? (Duration.Value - 1) : 0)) > 0)
					{
						DisplayErrorHandler?.Invoke(this, new List<string>
						{
							L.T("Invalid start date"),
							L.T("The combination of deadline and duration will result in an exceeded start date.")
						});
						return;
					}
					// Only the date part is kept, so the time of day from the picker is discarded.
					value = value.Date;
					WorkOrder.EndDate = value;
					OnPropertyChanged("EndDate");
				}
			}
		}

		/// <summary>
		/// Moves endDate back by duration - 1 days and keeps its time of day; for example, endDate
		/// 10 March 14:00 with duration 3 gives 8 March 14:00.
		/// </summary>
		private DateTime GetStartDate(DateTime endDate, int duration)
		{
			return DateTools.AddDaysKeepTimeOfDay(endDate, -(duration - 1));
		}

		public int? Duration
		{
			get
			{
				// The model stores -1 for "no duration"; this getter maps it to null, and the
				// setter maps null back to -1.
				if (WorkOrder.Duration == -1)
				{
					return null;
				}
				return WorkOrder.Duration;
			}
			set
			{
				if (Nullable.Equals(Duration, value))
				{
					return;
				}
				if (WorkOrder != null)
				{
					// Unlike EndDate, this only warns: the new duration is still stored. The
					// warning is skipped when a preventive plan is attached.
					if (HasViewInitialized && DateTime.Compare(DateTime.Now, GetStartDate(EndDate, value.HasValue ? value.Value - 1 : 0)) > 0 && WorkOrder.PreventivePlanMobile == null)
					{
						this.DisplayErrorHandler?.Invoke(this, new List<string>
						{
							L.T("Invalid start date"),
							L.T("The start date, defined from deadline and duration, is in the past")
						});
					}
					if (value.HasValue)
					{
						WorkOrder.Duration = value.Value;
					}
					else
					{
						WorkOrder.Duration = -1;
					}
				}
				OnPropertyChanged("Duration");
			}
		}

		public int WorkOrderType
		{
			get
			{
				// Reading this getter replaces None with PreventiveMaintenance in the model, so a
				// binding's first read already changes the work order.
				if (WorkOrder.Type == WorkOrderTypeEnum.None)
				{
					WorkOrder.Type = WorkOrderTypeEnum.PreventiveMaintenance;
				}
				return (int)WorkOrder.Type;
			}
			set
			{
				if (WorkOrderType != value)
				{
					WorkOrder.Type = (WorkOrderTypeEnum)value;
					OnPropertyChanged("WorkOrderType");
				}
			}
		}

		public bool IsWarrantyBased
		{
			get
			{
				return WorkOrder.IsWarrantyBased;
			}
			set
			{
				if (IsWarrantyBased != value)
				{
					WorkOrder.IsWarrantyBased = value;
					OnPropertyChanged("IsWarrantyBased");
				}
			}
		}

		public bool IsRegulatory
		{
			get
			{
				return WorkOrder.IsRegulatory;
			}
			set
			{
				if (IsRegulatory != value)
				{
					WorkOrder.IsRegulatory = value;
					OnPropertyChanged("IsRegulatory");
				}
			}
		}

		public double? ExpectedCost
		{
			get
			{
				return _ExpectedCost;
			}
			set
			{
				if (Nullable.Equals(_ExpectedCost, value))
				{
					return;
				}
				_ExpectedCost = value;
				// The string and the four requirement flags depend on the cost, so they are
				// notified together with the cost itself.
				OnPropertyChanged("ExpectedCostString");
				// A null cost is stored in the model as 0.
				WorkOrder.ExpectedCost = value.GetValueOrDefault();
				OnPropertyChanged("ExpectedCost");
				OnPropertyChanged("IsAccountRequired");
				OnPropertyChanged("IsProjectRequired");
				OnPropertyChanged("IsNotAccountRequired");
				OnPropertyChanged("IsNotProjectRequired");
			}
		}

		public string ExpectedCostString
		{
			get
			{
				double? expectedCost = _ExpectedCost;
				// Nullable ToString gives an empty string when there is no value, so a cleared
				// cost shows as blank rather than "0".
				return expectedCost.ToString() ?? "";
			}
		}

		public string CostItemNote
		{
			get
			{
				string template = L.T("{0} are locked because the work order contains stock items.");
				string expectedCostLabel = L.T("Expected cost");
				string accountSuffix;
				// The account part is added only when invoices are enabled and the organisation
				// has accounts. With both, the label becomes "Expected cost, Account" before being
				// placed into the template.
				if (!UserCache.Instance.Settings.IncludeInvoices || !(UserCache.Instance.OrganisationCache.Accounts?.Count > 0))
				{
					accountSuffix = "";
				}
				else
				{
					accountSuffix = ", " + L.T("Account");
				}
				return template.Replace("{0}", expectedCostLabel + accountSuffix);
			}
		}

		public string Repetition
		{
			get
			{
				return repetition;
			}
			set
			{
				if (!string.Equals(repetition, value, StringComparison.Ordinal))
				{
					repetition = value;
					OnPropertyChanged("Repetition");
				}
			}
		}

		public Section Section
		{
			get
			{
				return _Section;
			}
			set
			{
				if (Equals(_Section, value))
				{
					return;
				}
				_Section = value;
				OnPropertyChanged("Section");
				OnPropertyChanged("SectionName");
				// The chosen user is cleared only when the section ID actually changes, so
				// re-setting the same section keeps the user.
				if (WorkOrder.AssignedSectionMasterID != value?.MasterID)
				{
					WorkOrder.AssignedSectionMasterID = value?.MasterID ?? 0;
					SectionUser = null;
				}
				// If the new section has exactly one user, that user is picked automatically; with
				// zero or several, the choice is left to the user.
				List<SectionUser> list = UserCache.Instance.OrganisationCache.SectionUsers.Where((SectionUser u) => u.SectionID == value?.MasterID).ToList();
				if (list.Count == 1)
				{
					SectionUser = list.First();
				}
			}
		}

		public string SectionName => Section?.Name ?? "";

		public SectionUser SectionUser
		{
			get
			{
				return _SectionUser;
			}
			set
			{
				if (!Equals(_SectionUser, value))
				{
					_SectionUser = value;
					OnPropertyChanged("SectionUserName");
					// A null user is stored as master ID 0, which ValidateForm reports as a
					// missing "Responsible".
					WorkOrder.AssignedUserMasterID = value?.MasterID ?? 0;
					OnPropertyChanged("SectionUser");
				}
			}
		}

		public string SectionUserName => SectionUser?.Name ?? "";

		public string PriorityName => Priority?.Name ?? "";

		public WorkOrderPriority Priority
		{
			get
			{
				return _priority;
			}
			set
			{
				if (Equals(_priority, value))
				{
					return;
				}
				_priority = value;
				OnPropertyChanged("PriorityName");
				WorkOrder.PriorityMasterID = value?.MasterID ?? 0;
				OnPropertyChanged("Priority");
			}
		}

		public RPC_Company ExternalExecutor
		{
			get
			{
				return _ExternalExecutor;
			}
			set
			{
				if (!Equals(_ExternalExecutor, value))
				{
					_ExternalExecutor = value;
					OnPropertyChanged("ExternalExecutor");
					OnPropertyChanged("ExternalExecutorName");
					// Changing the executor marks it as changed for Send. It also drops a service
					// agreement that belongs to another company, so the two can never point at
					// different companies.
					if (WorkOrder.AssignedCompanyMasterID != value?.MasterID)
					{
						WorkOrder.AssignedCompanyMasterID = value?.MasterID ?? 0;
						_ExternalExecutorChanged = true;
						if (ExternalExecutor != null && ServiceAgreement != null && ServiceAgreement.CompanyMasterID != ExternalExecutor.MasterID)
						{
							ServiceAgreement = null;
						}
					}
				}
			}
		}

		public string ExternalExecutorName => ExternalExecutor?.Name ?? "";

		public MobileContactPerson Contact
		{
			get
			{
				return _Contact;
			}
			set
			{
				if (!Equals(_Contact, value))
				{
					_Contact = value;
					OnPropertyChanged("Contact");
					WorkOrder.MobileContactPerson = value;
					OnPropertyChanged("ContactName");
				}
			}
		}

		public string ContactName => Contact?.Name ?? "";

		public RPC_ServiceAgreement ServiceAgreement
		{
			get
			{
				return _ServiceAgreement;
			}
			set
			{
				if (!Equals(_ServiceAgreement, value))
				{
					_ServiceAgreement = value;
					OnPropertyChanged("ServiceAgreement");
					OnPropertyChanged("ServiceAgreementName");
					// A non-null agreement also selects its company as executor. That executor
					// setter then finds matching company IDs and leaves the agreement in place, so
					// the two setters do not recurse.
					if (WorkOrder.AssignedServiceAgreementMasterID != value?.MasterID && ServiceAgreement != null)
					{
						WorkOrder.AssignedServiceAgreementMasterID = value?.MasterID ?? 0;
						ExternalExecutor = UserCache.Instance.OrganisationCache.ExternalExecutors.SingleOrDefault((RPC_Company x) => x.MasterID == ServiceAgreement.CompanyMasterID);
					}
					else if (value == null)
					{
						WorkOrder.AssignedServiceAgreementMasterID = 0;
					}
				}
			}
		}

		public string ServiceAgreementName => ServiceAgreement?.Name ?? "";

		public string MultiAccountName
		{
			get
			{
				return _multiAccountName;
			}
			set
			{
				if (!string.Equals(_multiAccountName, value, StringComparison.Ordinal))
				{
					_multiAccountName = value;
					OnPropertyChanged("MultiAccountName");
				}
			}
		}

		public bool IsAccountRequired
		{
			get
			{
				// Required only when the order has an empty account list, the setting asks for
				// accounts on all work orders, the organisation has accounts, and the cost is
				// above zero; ValidateForm repeats this same rule.
				if (WorkOrder.Accounts?.Count == 0 && UserCache.Instance.Settings.UseAccountForAllWorkOrders && UserCache.Instance.OrganisationCache.Accounts.Count > 0)
				{
					return WorkOrder.ExpectedCost > 0.0;
				}
				return false;
			}
		}

		public bool IsNotAccountRequired
		{
			get
			{
				double? expectedCost = ExpectedCost;
				// True when the cost is exactly 0 or not entered; for example 0 gives true, null
				// gives true, and 50 gives false.
				if (!(expectedCost.GetValueOrDefault() == 0.0 && expectedCost.HasValue))
				{
					expectedCost = ExpectedCost;
					return !expectedCost.HasValue;
				}
				return true;
			}
		}

		public bool IsProjectRequired
		{
			get
			{
				if (ShowProject)
				{
					double? expectedCost = ExpectedCost;
					if (expectedCost.GetValueOrDefault() > 0.0 && expectedCost.HasValue)
					{
						return UserCache.Instance.Settings.UseProjectForAllWorkorders;
					}
				}
				return false;
			}
		}

		public bool IsNotProjectRequired
		{
			get
			{
				if (ShowProject)
				{
					double? expectedCost = ExpectedCost;
					// Once the project field is shown, a non-zero entered cost makes it required
					// exactly when the setting asks for projects on all work orders. A cost of 0
					// or no cost leaves it optional; when the field is hidden this is false.
					if (!(expectedCost.GetValueOrDefault() == 0.0 && expectedCost.HasValue) && ExpectedCost.HasValue)
					{
						return !UserCache.Instance.Settings.UseProjectForAllWorkorders;
					}
					return true;
				}
				return false;
			}
		}

		public RPC_Project Project
		{
			get
			{
				return _Project;
			}
			set
			{
				if (!Equals(_Project, value))
				{
					_Project = value;
					OnPropertyChanged("Project");
					WorkOrder.AssignedProjectMasterID = value?.MasterID ?? 0;
					OnPropertyChanged("ProjectName");
				}
			}
		}

		public bool ShowProject
		{
			get
			{
				// The project field needs three things: the project setting, at least one project
				// in the organisation, and a building on the work order.
				if (UserCache.Instance.Settings.UseProjectForBudgetAndInvoice)
				{
					if (UserCache.Instance.OrganisationCache.Projects?.Count > 0)
					{
						return WorkOrder?.RelatedBuildingMasterID > 0;
					}
					return false;
				}
				return false;
			}
		}

		public string ProjectName => Project?.Name ?? "";

		public string PreventivePlanText
		{
			get
			{
				return preventivePlanText;
			}
			set
			{
				if (!string.Equals(preventivePlanText, value, StringComparison.Ordinal))
				{
					preventivePlanText = value;
					OnPropertyChanged("PreventivePlanText");
				}
			}
		}

		public PreventivePlanMobile PreventivePlanMobile
		{
			get
			{
				return WorkOrder.PreventivePlanMobile;
			}
			set
			{
				if (!Equals(PreventivePlanMobile, value))
				{
					WorkOrder.PreventivePlanMobile = value;
					PreventivePlanText = "Aldrig";
					OnPropertyChanged("PreventivePlanMobile");
					OnPropertyChanged(PreventivePlanText);
				}
			}
		}

		public Double2? DrawingPosition
		{
			get
			{
				return _DrawingPosition;
			}
			set
			{
				if (Nullable.Equals(_DrawingPosition, value))
				{
					return;
				}
				if (WorkOrder == null)
				{
					return;
				}
				_DrawingPosition = value;
				OnPropertyChanged("DrawingPosition");
				if (value.HasValue)
				{
					// PlacementChanged is only ever raised here, never cleared, so an earlier
					// change stays recorded.
					WorkOrder.PlacementChanged = (WorkOrder.MapX != value.Value.X && WorkOrder.MapY != value.Value.Y) || WorkOrder.PlacementChanged;
					WorkOrder.MapX = value.Value.X;
					WorkOrder.MapY = value.Value.Y;
				}
				OnPropertyChanged("RoomName");
			}
		}

		public int DrawingMasterID
		{
			get
			{
				return _DrawingMasterID;
			}
			set
			{
				if (_DrawingMasterID != value)
				{
					if (WorkOrder == null)
					{
						return;
					}
					_DrawingMasterID = value;
					OnPropertyChanged("DrawingMasterID");
					// Any drawing change marks the placement as changed, even when the new ID
					// equals the model's current value.
					WorkOrder.DrawingMasterID = _DrawingMasterID;
					WorkOrder.PlacementChanged = true;
				}
			}
		}

		public int FloorMasterID
		{
			get
			{
				return _FloorMasterID;
			}
			set
			{
				if (_FloorMasterID != value)
				{
					if (WorkOrder == null)
					{
						return;
					}
					_FloorMasterID = value;
					OnPropertyChanged("FloorMasterID");
					WorkOrder.FloorMasterID = _FloorMasterID;
					WorkOrder.PlacementChanged = true;
				}
			}
		}

		public bool PlaceOnMap
		{
			get
			{
				return _PlaceOnMap;
			}
			set
			{
				if (_PlaceOnMap != value)
				{
					_PlaceOnMap = value;
					OnPropertyChanged("PlaceOnMap");
				}
			}
		}

		public Double2? MapPosition
		{
			get
			{
				return _MapPosition;
			}
			set
			{
				if (Nullable.Equals(_MapPosition, value))
				{
					return;
				}
				if (WorkOrder == null)
				{
					return;
				}
				_MapPosition = value;
				OnPropertyChanged("MapPosition");
				if (value.HasValue)
				{
					// The chosen position is remembered in UserConfig and saved at once. The
					// constructor uses it to decide whether a new work order should default to a
					// building.
					UserConfig.Instance.LastWorkOrderPlacedOnPosition = true;
					UserConfig.Instance.LastWorkOrderPosition = value.Value;
					UserConfig.Instance.Save();
					WorkOrder.PlacementChanged = (WorkOrder.Latitude != value.Value.X && WorkOrder.Latitude != value.Value.Y) || WorkOrder.PlacementChanged;
					WorkOrder.Latitude = value.Value.X;
					WorkOrder.Longitude = value.Value.Y;
				}
				else
				{
					UserConfig.Instance.LastWorkOrderPlacedOnPosition = false;
					// Clearing the position stores (0,0), which the constructor reads as "no
					// remembered position".
					UserConfig.Instance.LastWorkOrderPosition = new Double2(0.0, 0.0);
					UserConfig.Instance.Save();
					WorkOrder.PlacementChanged = (WorkOrder.Latitude != 0.0 && WorkOrder.Latitude != 0.0) || WorkOrder.PlacementChanged;
					WorkOrder.Latitude = 0.0;
					WorkOrder.Longitude = 0.0;
				}
				OnPropertyChanged("LotName");
			}
		}

		public Lot Lot
		{
			get
			{
				return _Lot;
			}
			set
			{
				if (Equals(_Lot, value))
				{
					return;
				}
				// Picking a lot while a map position is set remembers that position as the last
				// placement.
				if (value != null && MapPosition.HasValue)
				{
					UserConfig.Instance.LastWorkOrderPlacedOnPosition = true;
					UserConfig.Instance.LastWorkOrderPosition = MapPosition.Value;
					UserConfig.Instance.Save();
				}
				_Lot = value;
				OnPropertyChanged("LotName");
				OnPropertyChanged("Lot");
				WorkOrder.RelatedLotMasterID = value?.MasterID ?? 0;
				WorkOrder.PlacementChanged = true;
				OnPropertyChanged(LotName);
			}
		}

		public string LotName
		{
			get
			{
				// Four cases: no lot but a position gives "Placed on map: <position>"; neither
				// gives an empty string; a lot with no position gives "Lot (Estate)"; a lot with a
				// position gives "<position> Lot (Estate)".
				if (WorkOrder.RelatedLotMasterID <= 0 || Lot == null)
				{
					if (MapPosition.HasValue)
					{
						return L.T("Placed on map") + ": " + FMUtilities.GetPositionString(MapPosition);
					}
				}
				if (WorkOrder.RelatedLotMasterID <= 0 || Lot == null)
				{
					if (!MapPosition.HasValue)
					{
						return "";
					}
				}
				if (WorkOrder.RelatedLotMasterID > 0)
				{
					if (!MapPosition.HasValue)
					{
						return Lot.Name + " (" + Lot.EstateName + ")";
					}
				}
				return FMUtilities.GetPositionString(MapPosition) + " " + Lot.Name + " (" + Lot.EstateName + ")";
			}
			set
			{
				if (!string.Equals(LotName, value, StringComparison.Ordinal))
				{
					_LotName = value;
					OnPropertyChanged("LotName");
				}
			}
		}

		public BuildingInfo Building
		{
			get
			{
				return _Building;
			}
			set
			{
				if (Equals(_Building, value))
				{
					return;
				}
				// Choosing a building clears the remembered-position flag. It is saved with the
				// next UserConfig.Save call, not here.
				if (value != null)
				{
					UserConfig.Instance.LastWorkOrderPlacedOnPosition = false;
				}
				_Building = value;
				OnPropertyChanged("Building");
				OnPropertyChanged("BuildingName");
				// When the building ID changes, room and asset are cleared because they belong to
				// the old building. Visibility of room, asset and project is then refreshed, since
				// all three depend on the building ID.
				if (WorkOrder.RelatedBuildingMasterID != value?.MasterID)
				{
					WorkOrder.RelatedBuildingMasterID = Building?.MasterID ?? 0;
					Room = null;
					Asset = null;
					WorkOrder.PlacementChanged = true;
					OnPropertyChanged("ShowRoom");
					OnPropertyChanged("ShowAsset");
					OnPropertyChanged("ShowProject");
				}
			}
		}

		public string BuildingName
		{
			get
			{
				// A building ID with no loaded object means the asynchronous fetch in
				// SetMissingData is still running.
				if (WorkOrder?.RelatedBuildingMasterID > 0 && Building == null)
				{
					return L.T("Downloading") + "...";
				}
				return Building?.Name ?? "";
			}
		}

		public bool ShowRoom => WorkOrder?.RelatedBuildingMasterID > 0;

		public bool ShowAsset => WorkOrder?.RelatedBuildingMasterID > 0 || WorkOrder?.RelatedBuildingPartMasterID > 0;

		public bool HasPlacementAccess
		{
			get
			{
				return _HasPlacementAccess;
			}
			set
			{
				if (_HasPlacementAccess != value)
				{
					_HasPlacementAccess = value;
					OnPropertyChanged("HasPlacementAccess");
				}
			}
		}

		public RoomMobile Room
		{
			get
			{
				return _Room;
			}
			set
			{
				if (!Equals(_Room, value))
				{
					// The placement flag is computed from the old room ID, so it has to come
					// before the ID is overwritten.
					WorkOrder.PlacementChanged = (WorkOrder.RelatedRoomMasterID != value?.MasterID) || WorkOrder.PlacementChanged;
					WorkOrder.RelatedRoomMasterID = value?.MasterID ?? 0;
					_Room = value;
					OnPropertyChanged("Room");
					OnPropertyChanged("RoomName");
					OnPropertyChanged("ShowRoom");
				}
			}
		}

		public string RoomName
		{
			get
			{
				// A room ID with no loaded object means the room is still being fetched through
				// RoomCacheUpdated. Without a room, a drawing position shows a floor plan note and
				// no position shows nothing; otherwise the text reads "Name (area) - floor".
				if (WorkOrder.RelatedRoomMasterID > 0 && Room == null)
				{
					return L.T("Downloading") + "...";
				}
				if (WorkOrder.RelatedRoomMasterID <= 0 || Room == null)
				{
					if (DrawingPosition.HasValue)
					{
						return L.T("Placed on floor plan.");
					}
				}
				if (WorkOrder.RelatedRoomMasterID <= 0 || Room == null)
				{
					if (!DrawingPosition.HasValue)
					{
						return "";
					}
				}
				return Room.Name + " (" + Room.AreaText + ") - " + Room.FloorText;
			}
		}

		public AssetItem Asset
		{
			get
			{
				return _Asset;
			}
			set
			{
				if (Equals(_Asset, value))
				{
					return;
				}
				_Asset = value;
				OnPropertyChanged("Asset");
				// AssetName is derived from the asset here. SetPlacement can also set it directly
				// from a placement response without an asset object.
				AssetName = Asset?.Name ?? "";
				WorkOrder.PlacementChanged = (WorkOrder.RelatedBuildingPartMasterID != value?.MasterID) || WorkOrder.PlacementChanged;
				WorkOrder.RelatedBuildingPartMasterID = value?.MasterID ?? 0;
				OnPropertyChanged(AssetName);
			}
		}

		public string AssetName
		{
			get
			{
				return _AssetName;
			}
			set
			{
				if (!string.Equals(_AssetName, value, StringComparison.Ordinal))
				{
					_AssetName = value;
					OnPropertyChanged("AssetName");
				}
			}
		}

		public string BIMElementName
		{
			get
			{
				return _BIMElementName;
			}
			set
			{
				if (!string.Equals(_BIMElementName, value, StringComparison.Ordinal))
				{
					_BIMElementName = value;
					OnPropertyChanged("BIMElementName");
				}
			}
		}

		public override string PageTitle
		{
			get
			{
				// A master ID of 0 or below means the work order has not been saved on the server
				// yet.
				if (WorkOrder.MasterID <= 0)
				{
					return L.T("New work order");
				}
				return L.T("Edit work order");
			}
		}

		/// <summary>
		/// The layer fields are fetched from LayerFieldCache each time this is read; ValidateForm
		/// reads it while checking obligatory fields.
		/// </summary>
		public List<LayerFieldMobile> LayerFields => LayerFieldCache.Instance.GetLayerFields(CalbedexFmObjectTypeEnum.WorkOrder);

		public EditWorkOrderViewModel(WorkOrderMobile workOrder, WorkOrderMobileAction action = WorkOrderMobileAction.Create, Lot lot = null)
		{
			Action = action;
			SendCommand = new ClickCommand(delegate
			{
				Send();
			});
			Serializer serializer = new Serializer();
			// A serialize and deserialize round trip, so edits go into a separate WorkOrder
			// instance instead of the object that was passed in.
			WorkOrder = serializer.Deserialize<WorkOrderMobile>(serializer.Serialize(workOrder));
			WorkOrder.MinutesRegistered = -1;
			// A default building applies only to new work orders that have no position and no
			// building, and never to the HelpDeskCloseSuccess action.
			if (workOrder.MasterID <= 0 && action != WorkOrderMobileAction.HelpDeskCloseSuccess && HasNoPlacement())
			{
				// A remembered map position with a zero X or Y counts as none; then the order's
				// own building is used, or else the last building used in Send.
				if (!UserConfig.Instance.LastWorkOrderPlacedOnPosition || UserConfig.Instance.LastWorkOrderPosition.X == 0.0 || UserConfig.Instance.LastWorkOrderPosition.Y == 0.0)
				{
					if (workOrder.RelatedBuildingMasterID > 0)
					{
						Building = BuildingCache.Instance.GetBuilding(workOrder.RelatedBuildingMasterID);
					}
					else if (UserConfig.Instance.LastUsedBuildingMasterID > 0)
					{
						Building = BuildingCache.Instance.GetBuilding(UserConfig.Instance.LastUsedBuildingMasterID);
					}
					if (workOrder.RelatedRoomMasterID > 0)
					{
						// The room ID is only copied here; SetMissingData later turns it into a
						// Room once the building is known.
						WorkOrder.RelatedRoomMasterID = workOrder.RelatedRoomMasterID;
					}
				}
			}
			else
			{
				// Only this branch seeds _ExpectedCost from the model. On the new-order
				// default-placement path it stays null until the user enters a cost.
				_ExpectedCost = WorkOrder?.ExpectedCost;
			}
			// SetMissingData is async void and not awaited, so the constructor can return before a
			// building or room fetch has finished.
			SetMissingData();
			if (lot != null)
			{
				Lot = lot;
			}
		}

		/// <summary>
		/// True only when latitude and longitude are both 0 and there is no building ID.
		/// </summary>
		private bool HasNoPlacement()
		{
			if (WorkOrder.Latitude != 0.0 || WorkOrder.Longitude != 0.0)
			{
				return false;
			}
			if (WorkOrder.RelatedBuildingMasterID > 0)
			{
				return false;
			}
			return true;
		}

		private async void RoomCacheUpdated(object sender, EventArgs e)
		{
			// Unsubscribing first makes this handler run once for each subscription made in
			// SetMissingData.
			RoomReportCache.Instance.CacheChanged -= RoomCacheUpdated;
			Room = RoomReportCache.Instance.GetRoom(WorkOrder.RelatedRoomMasterID);
			// The room is still missing after the cache refresh, so access is marked as limited
			// and a direct fetch is tried. A failed fetch is ignored and leaves Room null.
			if (Room == null && WorkOrder.RelatedRoomMasterID > 0)
			{
				HasPlacementAccess = false;
				try
				{
					Room = await RoomReportCache.Instance.GetRoomAsync(WorkOrder.RelatedRoomMasterID);
				}
				catch (Exception)
				{
				}
			}
			OnPropertyChanged("RoomName");
		}

		/// <summary>
		/// Runs from the constructor and again from SetPlacement, so each lookup is skipped when
		/// its object is already set. Section comes before user because the Section setter may
		/// already pick the only user of a section, which makes the user lookup below a no-op.
		/// </summary>
		private async void SetMissingData()
		{
			OrganisationCache org = UserCache.Instance.OrganisationCache;
			if (WorkOrder.AssignedSectionMasterID > 0 && _Section == null)
			{
				Section = org.Sections.FirstOrDefault((Section x) => x.MasterID == WorkOrder.AssignedSectionMasterID);
			}
			if (WorkOrder.AssignedSectionMasterID > 0 && WorkOrder.AssignedUserMasterID > 0 && SectionUser == null)
			{
				SectionUser = org.SectionUsers.FirstOrDefault((SectionUser x) => x.MasterID == WorkOrder.AssignedUserMasterID && x.SectionID == WorkOrder.AssignedSectionMasterID);
			}
			if (WorkOrder.AssignedCompanyMasterID > 0 && _ExternalExecutor == null)
			{
				ExternalExecutor = org.ExternalExecutors.FirstOrDefault((RPC_Company x) => x.MasterID == WorkOrder.AssignedCompanyMasterID);
			}
			// With no stored priority, the organisation's default priority is chosen. That writes
			// its ID into the model through the Priority setter.
			if (WorkOrder.PriorityMasterID > 0)
			{
				Priority = org.WorkOrderPriorities.FirstOrDefault((WorkOrderPriority x) => x.MasterID == WorkOrder.PriorityMasterID);
			}
			else
			{
				Priority = org.WorkOrderPriorities.FirstOrDefault((WorkOrderPriority x) => x.IsDefaultPriority);
			}
			if (WorkOrder.MobileContactPerson != null)
			{
				Contact = WorkOrder.MobileContactPerson;
			}
			if (WorkOrder.AssignedServiceAgreementMasterID > 0 && _ServiceAgreement == null)
			{
				ServiceAgreement = org.ServiceContracts.FirstOrDefault((RPC_ServiceAgreement x) => x.MasterID == WorkOrder.AssignedServiceAgreementMasterID);
			}
			if (WorkOrder.Accounts != null && WorkOrder.Accounts.Any())
			{
				// Each account becomes its name directly followed by its number, and the entries
				// are joined with ", " for display.
				List<string> list = org.GetAccounts(WorkOrder.Accounts.Select((AccountMobile a) => a.AccountMasterID).ToList()).Select((RPC_Account a) => a.Name + a.AccountNumber).ToList();
				MultiAccountName = ((WorkOrder.Accounts?.Count > 0) ? string.Join(", ", list) : "");
			}
			if (WorkOrder.RelatedBuildingMasterID > 0)
			{
				Building building = BuildingCache.Instance.GetBuilding(WorkOrder.RelatedBuildingMasterID);
				// A building missing from the local cache marks placement access as limited and is
				// fetched asynchronously. A fetch error is swallowed, and the code after it then
				// runs with Building still null.
				if (building == null)
				{
					HasPlacementAccess = false;
					try
					{
						Building = await BuildingCache.Instance.GetBuildingAsync(WorkOrder.RelatedBuildingMasterID);
					}
					catch (Exception)
					{
					}
				}
				else
				{
					Building = building;
				}
			}
			// The room can only be looked up after the building is known. If it is not cached, the
			// room cache is pointed at that building and refreshed, and RoomCacheUpdated finishes
			// the job.
			if (Building != null && WorkOrder.RelatedRoomMasterID > 0)
			{
				Room = RoomReportCache.Instance.GetRoom(WorkOrder.RelatedRoomMasterID);
				if (Room == null)
				{
					RoomReportCache.Instance.CacheChanged += RoomCacheUpdated;
					RoomReportCache.Instance.UpdatePlacement(Building.MasterID, 0);
					RoomReportCache.Instance.Update(fireChanged: true, updateData: true);
				}
			}
			// NaN or zero coordinates count as "no drawing position".
			if (!double.IsNaN(WorkOrder.MapX) && !double.IsNaN(WorkOrder.MapY) && WorkOrder.MapX != 0.0 && WorkOrder.MapY != 0.0)
			{
				DrawingPosition = new Double2(WorkOrder.MapX, WorkOrder.MapY);
			}
			if (WorkOrder.RelatedBuildingPartMasterID > 0)
			{
				// The asset cache is pointed at this building part and refreshed; AssetChanged
				// builds the Asset when the cache reports back.
				UserCache.Instance.AssetReportCache.MasterID = WorkOrder.RelatedBuildingPartMasterID;
				UserCache.Instance.AssetReportCache.CacheChanged += AssetChanged;
				UserCache.Instance.AssetReportCache.Update(fireChanged: true, updateData: true);
			}
			// Latitude and longitude become MapPosition only when both are non-zero and not NaN.
			// That setter also writes the remembered position to UserConfig.
			if (!double.IsNaN(WorkOrder.Latitude) && !double.IsNaN(WorkOrder.Longitude) && WorkOrder.Latitude != 0.0 && WorkOrder.Longitude != 0.0)
			{
				MapPosition = new Double2(WorkOrder.Latitude, WorkOrder.Longitude);
			}
			if (WorkOrder.RelatedLotMasterID > 0)
			{
				Lot = LotCache.Instance.GetLot(WorkOrder.RelatedLotMasterID);
			}
		}

		private void AssetChanged(object sender, EventArgs e)
		{
			// Unsubscribing first keeps this as a one-shot callback. If no asset was loaded, Asset
			// stays as it was.
			UserCache.Instance.AssetReportCache.CacheChanged -= AssetChanged;
			AssetMobile asset = UserCache.Instance.AssetReportCache.Asset;
			if (asset != null)
			{
				ClassificationMobile classification = UserCache.Instance.AssetHierarchyCache.GetClassification(asset.ClassificationMasterID);
				// The display name adds the classification in parentheses when one is found; for
				// example asset "Pump" with classification "Ventilation" gives "Pump
				// (Ventilation)".
				Asset = new AssetItem
				{
					MasterID = asset.MasterID,
					Name = asset.Name + ((classification != null) ? (" (" + classification.Name + ")") : "")
				};
			}
		}

		public async void Send(WorkOrderActionEnum? actionEnum = null)
		{
			// Orders with a preventive plan need explicit confirmation; Cancel aborts before
			// validation.
			if (PreventivePlanMobile != null && !(await Navigation.DisplayAlert(L.T("Creates a preventive plan"), L.T("These settings will create a preventive plan and generate work orders for the following 30 days."), L.T("OK"), L.T("Cancel"))))
			{
				return;
			}
			if (!ValidateForm())
			{
				return;
			}
			bool externalExecutorChanged = ExternalExecutor != null && ExternalExecutor.HasAnyAccess && _ExternalExecutorChanged;
			// Without an explicit action, a newly assigned executor with access on a Created or
			// HelpDesk order raises ShowOrderNowPopup and stops. Calling Send again with an action
			// skips this branch.
			if (!actionEnum.HasValue && externalExecutorChanged && WorkOrder != null && (WorkOrder.Status == WorkOrderStatusEnum.Created || WorkOrder.Status == WorkOrderStatusEnum.HelpDesk))
			{
				ShowOrderNowPopup?.Invoke(this, EventArgs.Empty);
				return;
			}
			WorkOrder.Action = WorkOrderUtilities.MobileActionToAction(Action);
			if (actionEnum.HasValue)
			{
				// An explicit action is stored as the start help desk action for
				// HelpDeskCloseSuccess. For Create and InternalApprove it replaces the action
				// mapped just above; other actions keep the mapped one.
				switch (Action)
				{
				case WorkOrderMobileAction.HelpDeskCloseSuccess:
					WorkOrder.StartHelpDeskAction = actionEnum.Value;
					break;
				case WorkOrderMobileAction.Create:
				case WorkOrderMobileAction.InternalApprove:
					WorkOrder.Action = actionEnum.Value;
					break;
				}
			}
			WorkOrder.Name = Name?.Trim();
			WorkOrder.Description = Description?.Trim();
			// Photos are rebuilt from the current list on every send, so removed photos are not
			// carried over.
			WorkOrder.Photos = Photos.Select((DocumentFile x) => new MobilePhoto
			{
				Data = x.FileBytes
			}).ToList();
			// The condition covers new Closed orders and HelpDeskClosed orders with any master ID.
			// Both go to the action page instead of the outbox, and that page receives the already
			// trimmed WorkOrder.
			if ((WorkOrder.MasterID == 0 && Status == WorkOrderStatusEnum.Closed) || Status == WorkOrderStatusEnum.HelpDeskClosed)
			{
				WorkOrderMobileAction workOrderMobileAction = WorkOrderMobileAction.Create;
				if (Status == WorkOrderStatusEnum.Closed)
				{
					workOrderMobileAction = WorkOrderMobileAction.Close;
				}
				else if (Status == WorkOrderStatusEnum.HelpDeskClosed)
				{
					workOrderMobileAction = WorkOrderMobileAction.HelpDeskClose;
				}
				EditWorkOrderActionPage editWorkOrderActionPage = new EditWorkOrderActionPage(workOrderMobileAction, WorkOrder);
				await Navigation.PushAsync(editWorkOrderActionPage);
				return;
			}
			// These statuses override the action chosen above, so the queued WorkOrderAction
			// carries the matching mobile action.
			if (Status == WorkOrderStatusEnum.HelpDeskStopped)
			{
				WorkOrder.Action = WorkOrderActionEnum.HelpDeskStopped;
				Action = WorkOrderMobileAction.HelpDeskStop;
			}
			else if (Status == WorkOrderStatusEnum.PendingApproval)
			{
				WorkOrder.Action = WorkOrderActionEnum.InternalApproved;
				Action = WorkOrderMobileAction.InternalApprove;
			}
			WorkOrderAction item = new WorkOrderAction(WorkOrder, Action);
			Outbox<WorkOrderAction>.Instance.AddAction(item);
			Outbox<WorkOrderAction>.Instance.Fire();
			// The building is remembered so the constructor can offer it as the default for the
			// next new work order.
			if (WorkOrder.RelatedBuildingMasterID > 0)
			{
				UserConfig.Instance.LastUsedBuildingMasterID = WorkOrder.RelatedBuildingMasterID;
				UserConfig.Instance.Save();
			}
			this.SendHandler?.Invoke(this, EventArgs.Empty);
		}

		private bool ValidateForm()
		{
			List<string> list = new List<string>();
			// With a single account, it takes the whole expected cost. The account total must then
			// match the cost within 1e-6; for example 60 + 40 against 100 passes, while 60 + 30
			// raises AccountsErrorHandler and stops.
			if (UserCache.Instance.OrganisationCache.Accounts?.Count > 0 && WorkOrder.Accounts?.Count > 0)
			{
				List<AccountMobile> accounts = WorkOrder.Accounts;
				if (accounts != null && accounts.Count == 1)
				{
					WorkOrder.Accounts[0].Amount = WorkOrder.ExpectedCost;
				}
				List<AccountMobile> accountsToSum = WorkOrder.Accounts;
				double accountsTotal = ((accountsToSum == null) ? 0.0 : accountsToSum.Sum((AccountMobile a) => a.Amount));
				if (ExpectedCost.HasValue && Math.Abs(accountsTotal - ExpectedCost.Value) > 1E-06)
				{
					AccountsErrorHandler?.Invoke(this, EventArgs.Empty);
					return false;
				}
			}
			if (string.IsNullOrWhiteSpace(WorkOrder.Name))
			{
				list.Add(L.T("Work order title"));
			}
			// Both the -1 "no duration" value and 0 count as missing.
			if (WorkOrder.Duration <= 0)
			{
				list.Add(L.T("Duration"));
			}
			if (WorkOrder.EndDate.Ticks == 0L)
			{
				list.Add(L.T("Deadline"));
			}
			// The Section object must be loaded too, so an ID that was not found in the
			// organisation cache is reported as missing.
			if (WorkOrder.AssignedSectionMasterID <= 0 || Section == null)
			{
				list.Add(L.T("Section"));
			}
			if (WorkOrder.AssignedUserMasterID <= 0)
			{
				list.Add(L.T("Responsible"));
			}
			if (WorkOrder.Accounts?.Count == 0 && UserCache.Instance.Settings.UseAccountForAllWorkOrders && UserCache.Instance.OrganisationCache.Accounts.Count > 0 && WorkOrder.ExpectedCost > 0.0)
			{
				list.Add(L.T("Account"));
			}
			int? assignedProjectMasterID = WorkOrder.AssignedProjectMasterID;
			if (!(assignedProjectMasterID.GetValueOrDefault() > 0) && WorkOrder.ExpectedCost > 0.0 && UserCache.Instance.OrganisationCache.Projects.Count > 0 && UserCache.Instance.Settings.UseProjectForAllWorkorders)
			{
				list.Add(L.T("Project"));
			}
			// A field counts as missing when it is obligatory and the work order has no layer
			// value for it, or only an empty one. Direct children are checked the same way, one
			// level deep.
			if (LayerFields != null)
			{
				foreach (LayerFieldMobile lf in LayerFields)
				{
					LayerFieldInstanceMobile layerFieldInstanceMobile = WorkOrder.WorkOrderLayerData?.FirstOrDefault((LayerFieldInstanceMobile x) => x.LayerFieldMasterID == lf.MasterID);
					bool valueMissing = string.IsNullOrEmpty(layerFieldInstanceMobile?.TextValue);
					if (lf != null && lf.IsObligatory && valueMissing)
					{
						list.Add(lf.Name);
					}
					foreach (LayerFieldMobile child in lf.Children)
					{
						LayerFieldInstanceMobile layerFieldInstanceMobile2 = WorkOrder.WorkOrderLayerData?.FirstOrDefault((LayerFieldInstanceMobile x) => x.LayerFieldMasterID == child.MasterID);
						valueMissing = string.IsNullOrEmpty(layerFieldInstanceMobile2?.TextValue);
						if (child != null && child.IsObligatory && valueMissing)
						{
							list.Add(child.Name);
						}
					}
				}
			}
			if (list.Count > 0)
			{
				this.MissingFieldsHandler?.Invoke(this, list);
			}
			return list.Count == 0;
		}

		/// <summary>
		/// The building ID is written before the Building setter runs. When the cache returns that
		/// building, the setter sees no ID change and does not clear the room or the building part
		/// set here. SetMissingData then loads the objects behind these IDs.
		/// </summary>
		public void SetPlacement(PlacementResponse placement)
		{
			WorkOrder.RelatedBuildingMasterID = placement.BuildingMasterID;
			WorkOrder.RelatedBuildingPartMasterID = placement.BuildingPartMasterID;
			Building = BuildingCache.Instance.GetBuilding(placement.BuildingMasterID);
			AssetName = placement.BuildingPartName;
			BIMElementName = placement.BIMElementName;
			WorkOrder.RelatedBIMElementID = placement.BIMElementID;
			if (placement.RoomMasterID > 0)
			{
				WorkOrder.RelatedRoomMasterID = placement.RoomMasterID;
				Room = RoomReportCache.Instance.GetRoom(placement.RoomMasterID);
			}
			SetMissingData();
		}
	}
}
