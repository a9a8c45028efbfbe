/*
 * Downloads the element list of a BIM building and stores it as a text file under a per-building
 * folder, driving a popup's label, progress and buttons. Start fetches the building by its base
 * ID, then its elements by the building's own ID, and then writes the file. Stop only sets a flag
 * that is read after the write. Any failure is reported and leaves an error message with an OK
 * button.
 */
using System;
using System.IO;
using System.Linq;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using FM.Service;

namespace FMApp.ViewModels.Popups
{
    public class ModelDownloadViewModel : ActivityPopupViewModelBase
    {
        readonly int bimBuildingBaseID;
        bool stopped;

        public ModelDownloadViewModel(int bimBuildingBaseID)
        {
            this.bimBuildingBaseID = bimBuildingBaseID;
            HeaderLabel = L.T("Download model");
            ShowProgress = true;
        }

        // elements.txt: an element's id, unique id and name a line
        public static string ElementsFolder(int bimBuildingBaseID)
        {
            // For ID 12 this gives RootFolderPath/Models/12/Elements.
            return Path.Combine(DependencyServiceFactory.FileSystem.RootFolderPath, "Models", bimBuildingBaseID.ToString(), "Elements");
        }

        public override async void Start()
        {
            IsBusy = true;
            Label = L.T("Downloading model...");
            try
            {
                var building = await WS.Bim.BuildingGetByBaseIDAsync(bimBuildingBaseID, true);
                var elements = await WS.Bim.ElementGetForBuildingAsync(building.ID);
                var folder = ElementsFolder(bimBuildingBaseID);
                Directory.CreateDirectory(folder);
                // Fields are tab-separated, and any earlier file is replaced.
                File.WriteAllLines(Path.Combine(folder, "elements.txt"), elements.Select(x => x.ExternalID + "\t" + x.UniqueID + "\t" + x.Name));
                // Stopping does not cancel the requests or the write; it only keeps the popup from
                // reporting progress and success.
                if (stopped)
                {
                    return;
                }
                SetProgress(1);
                IsBusy = false;
                DispatchClosedEvent(ClosedEvent.Success);
            }
            catch (Exception e)
            {
                DaluxUtil.ReportError(e);
                IsBusy = false;
                Label = L.T("An error occured while downloading drawing models. Please try again.");
                ButtonLabel = L.T("OK");
                ShowButton = true;
                ShowCancelButton = false;
            }
        }

        public override void Stop()
        {
            stopped = true;
        }
    }
}
