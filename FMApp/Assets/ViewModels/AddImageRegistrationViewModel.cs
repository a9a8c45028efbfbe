/*
 * Builds an ImageRegistrationMobile for a point on a floor plan and holds the photo chosen for it.
 * The three commands only raise events, so taking pictures and sending are done by the event
 * handlers. Those handlers change the photo through SelectPicture or RemovePicture. Is3D is held
 * only in this view model and is not written into ImgReg.
 */
using System;
using System.IO;
using System.Windows.Input;
using Common.Utilities;
using Common.ViewModels;
using FM.Service;
using RalsaRo.Geometry2D;
using Xamarin.Forms;

namespace FMApp.Assets.ViewModels
{
    public class AddImageRegistrationViewModel : ViewModelBase
    {
        public event EventHandler TakePictureHandler;
        public event EventHandler TakeOscPictureHandler;
        public event EventHandler SendImageRegistrationHandler;
        public event EventHandler RemoveImageHandler;

        public ImageRegistrationMobile ImgReg { get; }

        public ICommand TakePictureCommand { get; }
        public ICommand TakeOscPictureCommand { get; }
        public ICommand SendImageRegistrationCommand { get; }

        public AddImageRegistrationViewModel(int floorMasterID, int buildingMasterID, int roomMasterID, Double2 mapPos)
        {
            PageTitle = L.T("Image registration");
            ImgReg = new ImageRegistrationMobile
            {
                Action = AssetActionEnum.Edit,
                RelatedFloorMasterID = floorMasterID,
                RelatedBuildingMasterID = buildingMasterID,
                RelatedRoomMasterID = Math.Max(roomMasterID, 0),
                MapX = mapPos.X,
                MapY = mapPos.Y
            };

            TakePictureCommand = new Command(() => TakePictureHandler?.Invoke(this, EventArgs.Empty));
            TakeOscPictureCommand = new Command(() => TakeOscPictureHandler?.Invoke(this, EventArgs.Empty));
            SendImageRegistrationCommand = new Command(() => SendImageRegistrationHandler?.Invoke(this, EventArgs.Empty));
        }

        public string Name
        {
            get { return ImgReg.Name; }
            set { ImgReg.Name = value; OnPropertyChanged(); }
        }

        public string Description
        {
            get { return ImgReg.Description; }
            set { ImgReg.Description = value; OnPropertyChanged(); }
        }

        bool is3D;
        public bool Is3D
        {
            get { return is3D; }
            set { is3D = value; OnPropertyChanged(); }
        }

        public bool PictureSelected => ImgReg.Photo != null;

        ImageSource takenPictureSource;
        public ImageSource TakenPictureSource
        {
            get { return takenPictureSource; }
            private set { takenPictureSource = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Stores the bytes on the registration and builds an ImageSource whose factory opens a new
        /// MemoryStream over the same array each time it runs. Null clears both. PictureSelected is
        /// notified because it is derived from ImgReg.Photo.
        /// </summary>
        public void SelectPicture(byte[] photo)
        {
            ImgReg.Photo = photo;
            TakenPictureSource = photo == null ? null : ImageSource.FromStream(() => new MemoryStream(photo));
            OnPropertyChanged(nameof(PictureSelected));
        }

        /// <summary>
        /// Goes through the same path as selecting null, so the picture source and PictureSelected
        /// update together.
        /// </summary>
        public void RemovePicture()
        {
            SelectPicture(null);
        }
    }
}
