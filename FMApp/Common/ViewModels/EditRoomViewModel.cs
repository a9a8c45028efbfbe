/*
 * Does for rooms what the building form does for buildings. Send validates that every obligatory
 * room layer field has a non-empty text value in Room.LayerData. Only when none is missing does it
 * queue a RoomAction for Room in the RoomAction outbox, fire the outbox and raise SendHandler.
 * Otherwise the missing field names go to MissingFieldsHandler.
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
	public class EditRoomViewModel : global::Common.ViewModels.ViewModelBase
	{
		public List<int> LayerfieldMasterIds;
		public RoomMobile Room;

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
				// Fetched anew on each access, and ValidateForm reads it twice, once for the null
				// check and once to loop.
				return LayerFieldCache.Instance.GetLayerFields(CalbedexFmObjectTypeEnum.Room);
			}
		}

		public EditRoomViewModel(int objectMasterID)
		{
			SendCommand = new Xamarin.Forms.Command(Send);
			this.PageTitle = global::Common.Utilities.L.T("Room information");
		}

		void Send()
		{
			if(!ValidateForm(true))
				return; 
			
			var action = new RoomAction(this.Room);
			Outbox<RoomAction>.Instance.AddAction(action);
			Outbox<RoomAction>.Instance.Fire();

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
					// Room must be set before sending. A null LayerData leaves data null, so every
					// obligatory field is then reported missing.
					var data = this.Room.LayerData?.FirstOrDefault(x => x.LayerFieldMasterID == lf.MasterID);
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

			return missingFields.Count == 0;
		}
	}
}
