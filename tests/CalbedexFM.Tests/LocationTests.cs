/*
 * Xunit tests that drive the app on a simulated phone through the locations features and check the
 * results on the screen and in the demo server's data. Each test runs in its own Phone.Run
 * session. Shared helpers open the map, tap rooms and edit the year built, so several tests follow
 * the same steps. The tests that place the device with the FM_GEO_POSITION environment variable
 * clear it in a finally block. The tests that go offline restore the connection in a finally
 * block, so a failing assertion does not leave the next test offline.
 */
using System;
using System.Linq;
using Android.Content;
using Common.Controls;
using FM.Common.Views;
using FM.Controls;
using FMApp.Common.Views;
using Xamarin.Forms;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 29-37: the locations tab, buildings, floor plans, rooms, pickers, filters, offline rooms and documents.</summary>
    public class LocationTests
    {
        /// <summary>Taps the room on the floor plan until its callout shows (a tap while a callout is open closes it).</summary>
        static void TapRoom(Phone phone, string position, string callout)
        {
            // The callout is checked before each tap, so a tap never lands while it is already
            // open. That matters because such a tap would close it. There are at most 8 attempts,
            // each waiting up to one second.
            for (int i = 0; i < 8 && !phone.Screen.Shows(callout); i++)
            {
                phone.Do("touch " + position);
                phone.Screen.WaitFor(callout, TimeSpan.FromSeconds(1));
            }
            // If the callout never appeared during the attempts, this wait fails the test with the
            // callout's text.
            phone.WaitFor(callout);
        }

        /// <summary>Opens the locations tab with the device at the main building and taps the building's outline on the map.</summary>
        static void SelectOnMap(Phone phone)
        {
            // The position must be set before the login so the map opens at the main building.
            // Callers clear it in their own finally blocks.
            Environment.SetEnvironmentVariable("FM_GEO_POSITION", "55.6761,12.5900");
            phone.LogIn();
            phone.Screen.Tap("Locations");
            // The map must have drawn the outline before the touch, or the tap lands on nothing
            // and only uses up an attempt.
            phone.WaitFor(() => phone.Views.Contains("outline (55.6761,12.59)"), "the building's outline on the map");
            // This retries the touch up to 5 times, one second apart, until the building chooser
            // appears.
            for (int i = 0; i < 5 && !phone.Screen.Shows("Select building"); i++)
            {
                phone.Do("touch 55.6761,12.5900");
                phone.Screen.WaitFor("Select building", TimeSpan.FromSeconds(1));
            }
            phone.WaitFor("Select building");
        }

        [Fact]
        public void TheMapShowsBuildingsAndLotsAndOpensTheTappedBuilding() => Phone.Run(phone =>
        {
            try
            {
                SelectOnMap(phone);
                // The map is read through Host.Invoke so its views are touched on the host's
                // thread. Sorting by name makes the comparison independent of the map's order.
                var shown = phone.Host.Invoke(() => phone.Screen.Page.Descendants().OfType<BuildingMap>().First().Buildings.Select(b => b.Name).OrderBy(n => n).ToList());
                Assert.Equal(new[] { "Harbour Campus grounds", "Main Building", "North Park School", "Workshop" }, shown);
                phone.Screen.Tap("Select building");
                phone.WaitFor(() => phone.Screen.Page is BuildingPage && phone.Screen.Title == "Main Building", "the building");
            }
            finally
            {
                // Clearing the position keeps later tests from starting at the building.
                Environment.SetEnvironmentVariable("FM_GEO_POSITION", null);
            }
        });

        [Fact]
        public void TheBuildingListOpensTheBuildingsDashboard() => Phone.Run(phone =>
        {
            phone.OpenBuilding("Workshop");
            Assert.Equal("Workshop", phone.Screen.Title);
            phone.WaitFor("Safety");
            Assert.DoesNotContain("Manuals", phone.Screen.Texts);
        });

        [Fact]
        public void TheDashboardShowsCountsFloorsDocumentsPhotosContactsAndSuppliers() => Phone.Run(phone =>
        {
            phone.OpenBuilding();
            phone.WaitFor("Manuals");
            var texts = phone.Screen.Texts;
            // The tile's count is the text just before the "Overdue" label, so with the texts
            // [..., "1", "Overdue", ...] it reads "1". If the label is missing, IndexOf gives -1,
            // and the index -2 throws.
            Assert.Equal("1", texts[texts.ToList().IndexOf("Overdue") - 1]);
            // The Tickets tile lists the building's new tickets, also after the Work orders tile's (4) list
            phone.Screen.Tap("4");
            phone.WaitFor("4 results");
            phone.Screen.Back();
            phone.Screen.Tap("Tickets");
            phone.WaitFor(() => phone.Screen.Shows("1 results") && phone.Screen.Shows("Indoor climate"), "the building's new ticket");
            phone.Screen.Back();
            // This checks the dashboard texts captured before the tile navigation, not the current
            // screen.
            Assert.Contains("1st floor", texts);
            phone.Screen.Tap("ImageContainer");
            phone.Screen.Answer("Show images and set favorite");
            phone.WaitFor(() => phone.Screen.Page is Common.Views.GalleryPage, "the photos");
            phone.Screen.Back();
            phone.Screen.Tap("View as list");
            phone.WaitFor("Karen Holm");
            phone.Screen.Tap("Karen Holm");
            phone.WaitFor(() => phone.Screen.Dialogs.Any(d => d.Buttons.Contains("Send email")), "the ways to contact");
            phone.Screen.Answer("Cancel");
            phone.Screen.Tap("Supplier");
            phone.WaitFor("Nordic Service hotline");
            // After tapping Supplier, the list shows the supplier contacts in place of the
            // building's own contacts.
            Assert.DoesNotContain("Karen Holm", phone.Screen.Texts);
            Assert.Empty(phone.Host.Errors);
        });

        /// <summary>
        /// The steps are shared by the valid-year and invalid-year tests. The address leads to the
        /// building information, where the estate name must show before the edit form opens.
        /// </summary>
        static void EditYearBuilt(Phone phone, string year)
        {
            phone.OpenBuilding();
            phone.Screen.Tap("Havnegade 1, 1058 Copenhagen");
            phone.WaitFor("Year built");
            Assert.Contains("Harbour Campus", phone.Screen.Texts);
            phone.Screen.Tap("Edit");
            phone.WaitFor(() => phone.Screen.Page is EditBuildingPage && phone.Screen.Shows("Year built"), "the edit form");
            phone.Screen.Type("Year built", year);
            phone.Screen.Tap("Save");
        }

        /// <summary>
        /// This reads the first layer value of building 201 in the demo server's data. It gives
        /// null when the building has no layer data.
        /// </summary>
        static string YearBuilt(Phone phone) => phone.Demo.Buildings.First(b => b.MasterID == 201).LayerData.FirstOrDefault()?.TextValue;

        [Fact]
        public void EditingABuildingSavesItsInformation() => Phone.Run(phone =>
        {
            EditYearBuilt(phone, "1975");
            // Saving is asynchronous, so the test waits for the server's value instead of
            // asserting it right away.
            phone.WaitFor(() => YearBuilt(phone) == "1975", "the year on the server");
        });

        [Fact]
        public void AYearBuiltThatIsNoNumberIsClearedAndNotSaved() => Phone.Run(phone =>
        {
            EditYearBuilt(phone, "abc");
            // A value that is not a number such as "abc" must end up null or empty on the server,
            // not stored as text.
            phone.WaitFor(() => string.IsNullOrEmpty(YearBuilt(phone)), "the year cleared on the server");
        });

        [Fact]
        public void TheFloorPlanShowsRoomsSwitchesFloorsAndCreatesFromThePlan() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan();
            // The plan's view text names the room and its position, and the taps use that position
            // 7,5.
            Assert.Contains("0.01 Reception (7,5)", phone.Views);
            TapRoom(phone, "7,5", "0.01 (Reception)");
            phone.Screen.Tap("Create");
            phone.WaitFor("Select object type");
            phone.Screen.Answer("Work order");
            phone.WaitFor(() => phone.Screen.Pages.Any(p => p is FMApp.PreventiveMaintenance.Views.EditWorkOrderPage), "the new work order");
            // The work order made from the plan carries the tapped room, its area and its floor as
            // its location.
            Assert.Contains("0.01 Reception (60 m²) - Ground floor", phone.Screen.Texts);
        });

        [Fact]
        public void TheFloorIsSwitchedInTheDrawingTreeAndThe3DButtonOpensTheModel() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan();
            // Tapping the plan's breadcrumb opens the drawing tree, listing the floor drawings.
            phone.Screen.Tap("Building Main Building (Havnegade 1, 1058 Copenhagen) ► Ground floor");
            phone.WaitFor("A-100");
            // Searching "1st" narrows the tree so the 1st floor can be tapped without scrolling.
            phone.Screen.Type("Search", "1st");
            phone.Screen.Tap("1st floor");
            phone.WaitFor("A-101");
            phone.Screen.Tap("A-101");
            phone.WaitFor(() => phone.Screen.Page is DrawingPage && phone.Screen.Title == "1st floor", "the 1st floor");
            phone.Screen.Tap("ThreeD");
            phone.WaitFor("Download model");
        });

        [Fact]
        public void EditingARoomSavesItsInformation() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan();
            TapRoom(phone, "7,5", "0.01 (Reception)");
            phone.Screen.Tap("0.01 (Reception)");
            phone.WaitFor(() => phone.Screen.Page is RoomReportPage && phone.Screen.Shows("Daily"), "the room");
            phone.Screen.Tap("Edit");
            phone.WaitFor("Cleaning");
            phone.Screen.Tap("Daily");
            phone.WaitFor("Weekly");
            phone.Screen.Tap("Weekly");
            phone.WaitFor(() => phone.Screen.Page is EditRoomPage, "the edit form");
            phone.Screen.Tap("Save");
            // Choosing Weekly in place of Daily changes room 501's cleaning value to 952 on the
            // server. The offline variant checks that it stays 951 until the connection returns.
            phone.WaitFor(() => phone.Demo.Rooms.First(r => r.MasterID == 501).LayerData.First().SelectedValueMasterID == 952, "the cleaning on the server");
        });

        [Fact]
        public void ThePickersSetTheBuildingAndRoomOfANewTicket() => Phone.Run(phone =>
        {
            try
            {
                // This starts at the map so the new ticket's building is preset to the main
                // building, whose rooms the room picker lists.
                SelectOnMap(phone);
                phone.Screen.Tap("Create");
                phone.Screen.Answer("Ticket");
                phone.WaitFor("Room");
                phone.Screen.Tap("Room");
                phone.WaitFor("0.03 Technical room");
                phone.Screen.Tap("0.03 Technical room");
                phone.WaitFor("0.03 Technical room (Technical room)");
                // Tapping the building name reopens the location picker. Choosing Workshop
                // replaces the building, and the test waits for the Workshop's text.
                phone.Screen.Tap("Main Building");
                phone.WaitFor(() => phone.Screen.Page is SelectLocationPage, "the location picker");
                phone.Screen.Tap("View as list");
                phone.WaitFor("Workshop");
                phone.Screen.Tap("Workshop");
                phone.WaitFor("Workshop and stores");
            }
            finally
            {
                Environment.SetEnvironmentVariable("FM_GEO_POSITION", null);
            }
        });

        [Fact]
        public void AFilterHidesTheRegistrationsItLeavesOut() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan();
            // The "1 results" tile shows the plan's registration count and opens the filter.
            phone.WaitFor("1 results");
            phone.Screen.Tap("1 results");
            phone.WaitFor("Apply");
            phone.Screen.Type("Enter search", "no such thing");
            phone.Screen.Tap("Apply");
            // A search that matches nothing leaves 0 results, and the summary text names the
            // filter applied.
            phone.WaitFor("0 results");
            Assert.Contains("Work orders containing 'no such thing'", phone.Screen.Texts);
        });

        [Fact]
        public void RoomsOfTheChosenEstatesAreFetchedForOfflineUse() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Screen.Tap("More");
            phone.Screen.Tap("Fetch rooms for offline use");
            // The count of 6 is the number of rooms offered before an estate is chosen.
            phone.WaitFor("Room count: 6");
            phone.Screen.Tap("Harbour Campus");
            phone.Screen.Tap("Download");
            phone.WaitFor("Rooms for the selected estates are now available offline.");
            phone.Screen.Tap("OK");
            phone.Do("offline");
            try
            {
                // Offline, the room picker of a new work order lists the stored rooms of the building chosen.
                phone.Screen.Tap("Work orders");
                phone.Screen.Tap("AddFAB");
                // Each step waits for its item before tapping it, because each tap opens the next
                // picker.
                foreach (string item in new[] { "Place on building", "View as list", "Workshop", "Room" })
                {
                    phone.WaitFor(item);
                    phone.Screen.Tap(item);
                }
                // The drawing tree can't be fetched offline: its popup closes, and the user lists the rooms.
                phone.WaitFor(() => phone.Screen.Shows("List") && !phone.Screen.Shows("Retrieving drawing hierarchy.."), "the rooms without the drawing tree");
                phone.Screen.Tap("List");
                phone.WaitFor("W.01 Workshop hall");
            }
            finally
            {
                // Going back online in a finally block keeps a failure here from leaving later
                // tests offline.
                phone.Do("online");
            }
        });

        [Fact]
        public void ABuildingsDocumentShowsItsInformationAndIsShared() => Phone.Run(phone =>
        {
            phone.OpenBuilding();
            phone.Screen.Tap("Manuals");
            phone.WaitFor("AHU-01 operation manual.txt");
            // The Manuals folder lists only its own documents, not the fire safety plan.
            Assert.DoesNotContain("Fire safety plan.txt", phone.Screen.Texts);
            phone.Screen.Tap("AHU-01 operation manual.txt");
            // The file page must show the size and the Share button before sharing, which shows
            // the file information has loaded.
            phone.WaitFor(() => phone.Screen.Page is FM.ModuleFileStore.Views.FileInfoPage && phone.Screen.Shows("162 B") && phone.Screen.Shows("Share"), "the file information");
            phone.Screen.Tap("Share");
            phone.WaitFor(() => phone.Host.StartedActivities.Any(a => a.Intent.Action == "android.intent.action.CHOOSER"), "the share sheet");

            // With the app's cache cleared since, sharing fetches the file again
            phone.Do("back");
            // These are the .txt copies kept in the DataCache folder that the cache writes to.
            // Deleting them forces the second share to download the file again.
            foreach (var cached in System.IO.Directory.GetFiles(phone.DataDir, "*.txt", System.IO.SearchOption.AllDirectories).Where(f => f.Contains("DataCache")))
                System.IO.File.Delete(cached);
            phone.Screen.Tap("Share");
            // A second chooser activity, a count of 2, shows the share went through after the
            // download.
            phone.WaitFor(() => phone.Host.StartedActivities.Count(a => a.Intent.Action == "android.intent.action.CHOOSER") == 2, "the share sheet once more");
        });

        [Fact]
        public void ABuildingEditSavedOfflineIsSentWhenOnline() => Phone.Run(phone =>
        {
            phone.OpenBuilding();
            phone.Screen.Tap("Havnegade 1, 1058 Copenhagen");
            phone.WaitFor("Year built");
            phone.Screen.Tap("Edit");
            phone.WaitFor(() => phone.Screen.Page is EditBuildingPage && phone.Screen.Shows("Year built"), "the edit form");
            phone.Do("offline");
            try
            {
                phone.Screen.Type("Year built", "1980");
                phone.Screen.Tap("Save");
                phone.WaitFor("The task has an update in the outbox.");
                // While offline the edit waits in the outbox, so the server still holds 1962.
                Assert.Equal("1962", YearBuilt(phone));
            }
            finally
            {
                phone.Do("online");
            }
            // After going online, the queued edit reaches the server, and the year changes to
            // 1980.
            phone.WaitFor(() => YearBuilt(phone) == "1980", "the year on the server");
        });

        [Fact]
        public void ARoomEditSavedOfflineIsSentWhenOnline() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan();
            TapRoom(phone, "7,5", "0.01 (Reception)");
            phone.Screen.Tap("0.01 (Reception)");
            phone.WaitFor(() => phone.Screen.Page is RoomReportPage && phone.Screen.Shows("Daily"), "the room");
            phone.Screen.Tap("Edit");
            phone.WaitFor("Daily");
            phone.Do("offline");
            try
            {
                phone.Screen.Tap("Daily");
                phone.WaitFor("Weekly");
                phone.Screen.Tap("Weekly");
                phone.WaitFor(() => phone.Screen.Page is EditRoomPage, "the edit form");
                phone.Screen.Tap("Save");
                phone.WaitFor(() => phone.Screen.Page is RoomReportPage, "the room");
                // While offline the server still holds 951, the value before the change.
                Assert.Equal(951, phone.Demo.Rooms.First(r => r.MasterID == 501).LayerData.First().SelectedValueMasterID);
            }
            finally
            {
                phone.Do("online");
            }
            phone.WaitFor(() => phone.Demo.Rooms.First(r => r.MasterID == 501).LayerData.First().SelectedValueMasterID == 952, "the cleaning on the server");
        });

        [Fact]
        public void TheBuildingListFindsBuildingsByTheWordsSearched() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Screen.Tap("Locations");
            phone.Screen.Tap("View as list");
            phone.WaitFor("Workshop");
            phone.Screen.Type("Search", "park school");
            // Both words "park" and "school" must match, so Workshop disappears while North Park
            // School stays.
            phone.WaitFor(() => !phone.Screen.Shows("Workshop"), "only the school");
            Assert.Contains("North Park School", phone.Screen.Texts);
            Assert.DoesNotContain("Main Building", phone.Screen.Texts);
        });

        [Fact]
        public void ANewBuildingPhotoIsShownForApprovalAndSaved() => Phone.Run(phone =>
        {
            // The picture is handed back to the app as the gallery's result once the app asks for
            // content.
            string picture = phone.Gif("photo.gif");
            phone.OpenBuilding();
            phone.Screen.Tap("ImageContainer");
            phone.Screen.Answer("Add new image");
            phone.WaitFor("Choose photo");
            phone.Screen.Tap("Choose photo");
            phone.WaitFor(() => phone.Host.StartedActivities.Any(a => a.Intent.Action == Intent.ActionGetContent), "the gallery");
            phone.Do("return " + picture);
            phone.WaitFor(() => phone.Screen.Page is DisplayImagePage, "the photo to approve");
            phone.Screen.Tap("Save");
            // The photo is only saved after the approval page, and the server then holds 3 photos
            // for building 201.
            phone.WaitFor(() => phone.Demo.Photos.Count(p => p.ObjectMasterID == 201) == 3, "the photo on the server");
        });
    }
}
