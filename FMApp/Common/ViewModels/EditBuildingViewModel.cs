/*
 * Holds a building's edit form and submits it. Send runs ValidateForm, which checks that each
 * obligatory building layer field has a non-empty text value in Building.LayerData. Only when none
 * is missing does Send wrap Building in a BuildingAction, add it to the BuildingAction outbox,
 * fire the outbox and raise SendHandler. Otherwise the names of the missing fields go to
 * MissingFieldsHandler and nothing is queued. Building must be assigned before the send command
 * runs, since validation reads it. Filter3DArguments just pairs a filter list with a checkmark
 * flag.
 */
using FM.Assets.Caching;
using FM.Common.Caching;
using FM.Service;
using Common.Caching.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace FMApp.Common.ViewModels
{
	public class Filter3DArguments
	{
		public List<BIMProxy.ViewElementFilter> Filters;
		public bool CheckmarkSelectedMode;

		public Filter3DArguments(List<BIMProxy.ViewElementFilter> filters, bool checkmarkSelectedMode)
		{
			this.Filters = filters;
			this.CheckmarkSelectedMode = checkmarkSelectedMode;
		}
	}
}

namespace FMApp.Common.ViewModels
{
	public class EditBuildingViewModel : global::Common.ViewModels.ViewModelBase
	{
		public List<int> LayerfieldMasterIds;
		public Building Building;
		public event EventHandler SendHandler;
		public event EventHandler CloseHandler;
		public event EventHandler<List<string>> MissingFieldsHandler;

		ICommand _sendCommand;
		public ICommand SendCommand
		{
			get { return _sendCommand; }
			private set
			{
				if (object.Equals(_sendCommand, value))
					return;
				_sendCommand = value;
				OnPropertyChanged();
			}
		}
		ICommand _closeCommand;
		public ICommand CloseCommand
		{
			get { return _closeCommand; }
			private set
			{
				if (object.Equals(_closeCommand, value))
					return;
				_closeCommand = value;
				OnPropertyChanged();
			}
		}

		public List<LayerFieldMobile> LayerFields
		{
			get
			{
				// Read from the shared cache on every access, so validation uses whatever building
				// fields the cache holds at send time.
				return LayerFieldCache.Instance.GetLayerFields(CalbedexFmObjectTypeEnum.Building);
			}
		}

		public EditBuildingViewModel(int objectMasterID)
		{
			SendCommand = new Xamarin.Forms.Command(Send);
			this.PageTitle = global::Common.Utilities.L.T("Building information");
		}

		void Send()
		{
			if(!ValidateForm())
				return;

			BuildingAction action = new BuildingAction(this.Building);
			
			Outbox<BuildingAction>.Instance.AddAction(action);
			Outbox<BuildingAction>.Instance.Fire();

			if (this.SendHandler != null)
			{
				this.SendHandler(this, EventArgs.Empty);
			}
		}

		bool ValidateForm(bool dispatchEvent = true)
		{
			var missingFields = new List<string>();

			if (this.LayerFields != null)
			{
				foreach (LayerFieldMobile lf in this.LayerFields)
				{
					// A field counts as empty when Building has no LayerData, has no entry with
					// this field's master ID, or has an entry whose TextValue is null or empty.
					var data = this.Building.LayerData?.FirstOrDefault(x => x.LayerFieldMasterID == lf.MasterID);
					bool emptyField = data == null || string.IsNullOrEmpty(data.TextValue);

					if (lf != null && lf.IsObligatory && emptyField)
					{
						missingFields.Add(lf.Name);
					}
				}
			}

			if (missingFields.Count > 0)
			{
				this.MissingFieldsHandler?.Invoke(this, missingFields);
			}

			// True only when nothing was missing, so a null or empty field list always passes.
			return missingFields.Count == 0;
		}
	}
}
