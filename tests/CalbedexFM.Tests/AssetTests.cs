/*
 * Drives the app's assets tab through a simulated phone. Each test runs inside Phone.Run, taps and
 * types on phone.Screen, and sends device events such as camera scans, touches and network changes
 * through phone.Do. It then checks both what the screen shows and what the demo server in
 * phone.Demo has stored. The helpers build on each other, OpenAsset starting from OpenBuilding,
 * and each tap waits first for the text it needs. Changes made on the phone are confirmed by
 * polling the server with WaitFor until the record matches.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Common.Views;
using FM.Service;
using FMApp.Assets.Views;
using FMApp.Common.Views;
using SkiaSharp;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 21-28: the assets tab.</summary>
    public class AssetTests
    {
        /// <summary>
        /// Common prefix of the scanned QR codes, which the tests extend with further fields
        /// separated by ||.
        /// </summary>
        const string Code = "v2||4711||";

        /// <summary>
        /// Logs in, switches the building selection to the list view, opens the building, and waits
        /// for one of its asset folders as the sign that the folders are shown.
        /// </summary>
        static void OpenBuilding(Phone phone)
        {
            phone.LogIn();
            phone.Screen.Tap("Assets");
            phone.WaitFor("Select building");
            phone.Screen.Tap("View as list");
            phone.WaitFor("Main Building");
            phone.Screen.Tap("Main Building");
            phone.WaitFor("32 - Ventilation");
        }

        /// <summary>
        /// Continues from the building into a folder and then an asset; the report counts as open
        /// once Placement shows.
        /// </summary>
        static void OpenAsset(Phone phone, string folder, string asset)
        {
            OpenBuilding(phone);
            phone.Screen.Tap(folder);
            phone.WaitFor(asset);
            phone.Screen.Tap(asset);
            phone.WaitFor("Placement");
        }

        // The room picker opens on the drawing while no view type is chosen yet (job 34): the user touches the room and selects it.
        static void PickRoomOnTheDrawing(Phone phone, string room, string position)
        {
            // First waits until the drawing is the chosen view type and some view starts with the
            // room and ends with the touch position in parentheses, so the touch can land on that
            // room. It then touches at most eight times, waiting up to a second after each, and
            // stops as soon as Select shows.
            phone.WaitFor(() => phone.Screen.Describe().Contains("(x) Drawing") && phone.Views.Any(v => v.StartsWith(room) && v.EndsWith($"({position})")), "the drawing in the room picker");
            for (int i = 0; i < 8 && !phone.Screen.Shows("Select"); i++)
            {
                phone.Do("touch " + position);
                phone.Screen.WaitFor("Select", TimeSpan.FromSeconds(1));
            }
            phone.Screen.Tap("Select");
        }

        static void Scan(Phone phone, string code)
        {
            // The scan page is opened first, then the code is handed over as if the camera had
            // read it.
            phone.Screen.Tap("QR");
            phone.Do("camera qr " + code);
        }

        static void Act(Phone phone, string action)
        {
            // The actions button takes a tap within half a second of the last as a double tap: the user taps again.
            phone.WaitFor(() =>
            {
                // Each attempt taps the button and waits up to a second for the action; WaitFor
                // repeats the attempt until the action shows.
                phone.Screen.Tap("ReplyButton");
                return phone.Screen.WaitFor(action, TimeSpan.FromSeconds(1));
            }, action);
            phone.Screen.Tap(action);
        }

        static void EditDescription(Phone phone, string text)
        {
            // The description field is found by its current text, so this expects the asset's
            // unchanged description.
            phone.Screen.Tap("Edit");
            phone.WaitFor("Air handling unit for the ground floor");
            phone.Screen.Type("Air handling unit for the ground floor", text);
            phone.Screen.Tap("Save");
            // Saving must lead back to the report page before the caller goes on.
            phone.WaitFor(() => phone.Screen.Page is AssetReportPage, "the report");
        }

        /// <summary>
        /// The server's copy of an asset, looked up by its master id; null once the asset has been
        /// deleted.
        /// </summary>
        static AssetMobile Asset(Phone phone, int id) => phone.Demo.Assets.FirstOrDefault(a => a.MasterID == id);

        [Fact]
        public void BrowsingABuildingsAssetsByRoomAndDiscipline() => Phone.Run(phone =>
        {
            OpenBuilding(phone);
            Assert.True(phone.Screen.Shows("31 - Heating") && phone.Screen.Shows("43 - Electricity meters"));
            // All rooms leads through the drawing tree to a room picked on the drawing, after
            // which the assets page must show only that room's folders.
            phone.Screen.Tap("All rooms");
            phone.WaitFor(() => phone.Screen.Page is FM.Common.Views.DrawingSelectionTreePage, "the drawing tree");
            foreach (string item in new[] { "Main Building", "Ground floor", "A-100" })
            {
                phone.WaitFor(item);
                phone.Screen.Tap(item);
            }
            PickRoomOnTheDrawing(phone, "0.03 Technical room", "23,5");
            phone.WaitFor(() => phone.Screen.Page is AssetMainPage && phone.Screen.Shows("32 - Ventilation") && !phone.Screen.Shows("31 - Heating"), "the room's folders");
            // The discipline filter narrows the folders further, so only the electricity meters
            // remain.
            phone.Screen.Tap("Disciplines");
            phone.WaitFor("Electrical [ ]");
            phone.Screen.Tap("Electrical [ ]");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => phone.Screen.Shows("43 - Electricity meters") && !phone.Screen.Shows("32 - Ventilation") && !phone.Screen.Shows("31 - Heating"), "the discipline's folders");
            phone.Screen.Tap("43 - Electricity meters");
            phone.WaitFor("Main electricity meter");
        });

        [Fact]
        public void AnAssetsReportShowsItsDataAndPlacement() => Phone.Run(phone =>
        {
            OpenAsset(phone, "32 - Ventilation", "AHU-01 Air handling unit");
            Assert.Equal("AHU-01 Air handling unit", phone.Screen.Title);
            // Describe() is the failure message, so a missing value shows the whole screen.
            Assert.True(phone.Screen.Shows("Ventilation") && phone.Screen.Shows("0.03 Technical room") && phone.Screen.Shows("3200") && phone.Screen.Shows("Nordic Air 3000"), phone.Screen.Describe());
        });

        [Fact]
        public void ANewAssetNeedsItsDisciplinesAndIsAddedToItsFolder() => Phone.Run(phone =>
        {
            OpenBuilding(phone);
            phone.Screen.Tap("AddFAB");
            phone.WaitFor("Asset name");
            phone.Screen.Type("Asset name", "Pump P-3");
            phone.Screen.Tap("Classification");
            phone.WaitFor("3 Technical installations");
            phone.Screen.Tap("3 Technical installations");
            phone.WaitFor("31 Heating");
            phone.Screen.Tap("31 Heating");
            phone.WaitFor(() => phone.Screen.Page is AddAssetPage, "the new asset");
            // The first save, made without a discipline, must be refused with a Missing fields
            // dialog.
            phone.Screen.Tap("Save");
            phone.WaitFor("Missing fields");
            phone.Screen.Answer("OK");
            phone.Screen.Tap("Disciplines");
            phone.WaitFor("Heating and plumbing [ ]");
            phone.Screen.Tap("Heating and plumbing [ ]");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => phone.Screen.Page is AddAssetPage, "the new asset");
            phone.Screen.Tap("Save");
            // The server record is matched by name, classification id and building id; only then
            // is the new asset looked for under its folder.
            phone.WaitFor(() => phone.Demo.Assets.Any(a => a.Name == "Pump P-3" && a.ClassificationMasterID == 803 && a.RelatedBuildingMasterID == 201), "the asset on the server");
            phone.WaitFor(() => phone.Screen.Page is AssetMainPage && phone.Screen.Shows("31 - Heating"), "the assets page");
            phone.Screen.Tap("31 - Heating");
            phone.WaitFor("Pump P-3");
        });

        [Fact]
        public void EditingAnAssetSendsItToTheServer() => Phone.Run(phone =>
        {
            OpenAsset(phone, "32 - Ventilation", "AHU-01 Air handling unit");
            phone.Screen.Tap("Edit");
            phone.WaitFor(() => phone.Screen.Page is AddAssetPage, "the edit form");
            // Tapping the current room opens the location picker, which is walked down through the
            // building, the floor and the drawing.
            foreach (string item in new[] { "0.03 Technical room", "Main Building", "Ground floor", "A-100" })
            {
                phone.WaitFor(item);
                phone.Screen.Tap(item);
            }
            PickRoomOnTheDrawing(phone, "0.02 Meeting room", "16,5");
            phone.WaitFor(() => phone.Screen.Page is AddAssetPage && phone.Screen.Shows("0.02 Meeting room"), "the room picked");
            phone.Screen.Type("Air handling unit for the ground floor", "Serviced in May");
            phone.Screen.Tap("Save");
            // Both the new description and the new room id must reach the server before the report
            // is checked.
            phone.WaitFor(() => Asset(phone, 601).Description == "Serviced in May" && Asset(phone, 601).RelatedRoomMasterID == 502, "the edit on the server");
            phone.WaitFor("Serviced in May");
        });

        [Fact]
        public void DeletingAnAssetRemovesItFromTheServer() => Phone.Run(phone =>
        {
            OpenAsset(phone, "31 - Heating", "Radiator valve R-12");
            phone.Screen.Tap("Edit");
            phone.WaitFor("Edit asset");
            // Delete is reached from the edit page and asks for confirmation first.
            phone.Screen.Tap("Delete");
            phone.WaitFor("Delete asset?");
            phone.Screen.Answer("Delete");
            // Asset returns null once the server no longer has id 602; the folder list is checked
            // only after that.
            phone.WaitFor(() => Asset(phone, 602) == null, "the asset gone from the server");
            phone.WaitFor(() => phone.Screen.Page is AssetListPage && !phone.Screen.Shows("Radiator valve R-12"), "the folder without the asset");
        });

        [Fact]
        public void AMeterReadingIsSentToTheServer() => Phone.Run(phone =>
        {
            OpenAsset(phone, "43 - Electricity meters", "Main electricity meter");
            Act(phone, "Add reading");
            phone.WaitFor("Reading value");
            phone.Screen.Type("Reading value", "13500");
            phone.Screen.Tap("Save");
            // Polls the server for the value, then checks that the report shows it too.
            phone.WaitFor(() => phone.Demo.Readings.Any(r => r.MeasurementValue == 13500), "the reading on the server");
            phone.WaitFor("13500");
        });

        [Fact]
        public void AReadingBelowTheLatestIsSentOnlyWhenConfirmed() => Phone.Run(phone =>
        {
            OpenAsset(phone, "43 - Electricity meters", "Main electricity meter");
            phone.Screen.Tap("Add reading");
            phone.WaitFor("Reading value");
            phone.Screen.Type("Reading value", "15");
            phone.Screen.Tap("Save");
            // Saving 15 raises a confirmation dialog; while it is open no reading with that value
            // may be on the server, and answering Yes sends it.
            phone.WaitFor("Value is high");
            Assert.DoesNotContain(phone.Demo.Readings, r => r.MeasurementValue == 15);
            phone.Screen.Answer("Yes");
            phone.WaitFor(() => phone.Demo.Readings.Any(r => r.MeasurementValue == 15), "the reading on the server");
        });

        [Fact]
        public void AnAssetsRelatedWorkIsListed() => Phone.Run(phone =>
        {
            OpenAsset(phone, "32 - Ventilation", "AHU-01 Air handling unit");
            // Opens the asset's upcoming work orders, whose page title is the action's name, then
            // goes back for its service agreements.
            Act(phone, "Show upcoming work orders");
            phone.WaitFor("Replace filters in AHU-01");
            Assert.Equal("Show upcoming work orders", phone.Screen.Title);
            phone.Screen.Back();
            Act(phone, "Show service agreements");
            phone.WaitFor("Ventilation service 2026");
            phone.Screen.Tap("Ventilation service 2026");
            phone.WaitFor("Nordic Service");
        });

        [Fact]
        public void AnAssetSavedOfflineWaitsInTheOutboxUntilOnline() => Phone.Run(phone =>
        {
            OpenAsset(phone, "32 - Ventilation", "AHU-01 Air handling unit");
            // The edit is made offline. The finally block puts the phone back online even if a
            // check fails, and the waits after it need the connection.
            phone.Do("offline");
            try
            {
                EditDescription(phone, "Filter changed");
                // Two steps back lead from the report to the assets page, where the Outbox lists
                // the pending edit.
                phone.Screen.Back();
                phone.Screen.Back();
                phone.WaitFor(() => phone.Screen.Page is AssetMainPage, "the assets page");
                phone.Screen.Tap("Outbox");
                phone.WaitFor("AHU-01 Air handling unit (Ventilation)");
                // While the phone is offline, the server still holds the old description.
                Assert.NotEqual("Filter changed", Asset(phone, 601).Description);
            }
            finally
            {
                phone.Do("online");
            }
            // Back online, the edit reaches the server and its entry leaves the outbox.
            phone.WaitFor(() => Asset(phone, 601).Description == "Filter changed", "the edit on the server");
            phone.WaitFor(() => !phone.Screen.Shows("AHU-01 Air handling unit (Ventilation)"), "an empty outbox");
        });

        [Fact]
        public void ScanningARoomsCodeShowsWhatCanBeDoneThere() => Phone.Run(phone =>
        {
            OpenBuilding(phone);
            // A room code: the fields after the prefix include the room's name and number, which
            // the result page shows. The page offers a work order but no asset to open.
            Scan(phone, Code + "9||503||201||Technical room||0.03 Technical room");
            phone.WaitFor(() => phone.Screen.Page is QrResultPage, "the QR result");
            phone.WaitFor("Create workorder");
            Assert.False(phone.Screen.Shows("Open asset"));
            Assert.Contains(phone.Screen.Texts, t => t.StartsWith("Technical room, 0.03 Technical room"));
        });

        [Fact]
        public void ScanningAnAssetsCodeOpensItsReport() => Phone.Run(phone =>
        {
            OpenBuilding(phone);
            // An asset code skips the result page and goes straight to the asset's report.
            Scan(phone, Code + "23||603||201||805||Electricity meters||Main electricity meter");
            phone.WaitFor(() => phone.Screen.Page is AssetReportPage, "the asset report");
            phone.WaitFor("571313");
            Assert.Contains("Electrical", phone.Screen.Texts);
        });

        [Fact]
        public void AnUnreadableAnotherCustomersOrUnknownQrCodeIsRefused() => Phone.Run(phone =>
        {
            OpenBuilding(phone);
            // Three refusals in turn. The first is text that isn't a code at all. The second is a
            // code differing from Code in its second field, which gets the customer mismatch
            // message while the scan page stays open. The third is a code whose room the server
            // doesn't know.
            Scan(phone, "hello");
            phone.WaitFor("Invalid QR-code");
            phone.Screen.Answer("OK");
            phone.Do("camera qr v2||5150||9||503||201||Technical room||0.03");
            phone.WaitFor("Your customer ID does not match the customer ID of the QR code.");
            phone.Screen.Answer("OK");
            Assert.IsType<ScanQRPage>(phone.Screen.Page);
            phone.Do("camera qr " + Code + "9||999||201||Lost||0.99 Lost");
            phone.WaitFor("Error loading QR code data");
        });

        [Fact]
        public void AnImageRegistrationNeedsANameAndAPhotoAndIsSavedOnTheServer() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Screen.Tap("Locations");
            phone.Screen.Tap("View as list");
            phone.WaitFor("Main Building");
            phone.Screen.Tap("Main Building");
            phone.WaitFor("Ground floor");
            phone.Screen.Tap("Ground floor");
            phone.WaitFor(() => phone.Screen.Page is DrawingPage && phone.Screen.Texts.Any(t => t.EndsWith(" results")), "the floor plan");
            // Touches the room at most eight times, waiting up to a second after each, until its
            // callout shows.
            for (int i = 0; i < 8 && !phone.Screen.Shows("0.03 (Technical room)"); i++)
            {
                phone.Do("touch 23,5");
                phone.Screen.WaitFor("0.03 (Technical room)", TimeSpan.FromSeconds(1));
            }
            phone.WaitFor("0.03 (Technical room)");
            phone.Screen.Tap("Create");
            phone.Screen.Answer("Image registration");
            phone.WaitFor(() => phone.Screen.Page is AddImageRegistrationPage, "the image registration");
            phone.Screen.Type("Name", "Crack in wall");
            // A registration with only a name is refused until a photo is added.
            phone.Screen.Tap("Save");
            phone.WaitFor("Image registration not complete!");
            phone.Screen.Answer("OK");
            phone.Screen.Tap("Take photo");
            phone.WaitFor("Choose photo");
            // Hands the camera a picture and presses its shutter; the form then no longer offers
            // Take photo.
            phone.Do("camera picture " + phone.Gif("wall.gif"));
            phone.Do("tap TakePhotoButton");
            phone.WaitFor(() => phone.Screen.Page is AddImageRegistrationPage && !phone.Screen.Shows("Take photo"), "the photo");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => phone.Demo.ImageRegistrations.Any(r => r.Name == "Crack in wall" && r.RelatedRoomMasterID == 503), "the registration on the server");
            // The stored photo is decoded with SkiaSharp to check that it was saved as a 2048 by
            // 2048 JPEG.
            using var photo = SKCodec.Create(new MemoryStream(phone.Demo.ImageRegistrations.Single(r => r.Name == "Crack in wall").Photo));
            Assert.Equal((SKEncodedImageFormat.Jpeg, 2048, 2048), (photo.EncodedFormat, photo.Info.Width, photo.Info.Height));
        });
    }
}
