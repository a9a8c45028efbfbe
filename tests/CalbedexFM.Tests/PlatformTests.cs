/*
 * Runs the 3D model viewer, its AR mode, the BIM element page and Android services (camera
 * permission, clipboard, gallery pick, photo marking) end to end. Every test runs through
 * Phone.Run, so each one gets a fresh server, data folder and copy of the app's statics. The
 * helpers build on each other: Open3D opens the ground-floor plan and downloads the model, OpenAR
 * starts from there, and the tap and asset-button helpers then act on element 50001. Results are
 * checked on the screen, on the host (camera, clipboard, started activities) and in Server.Store,
 * which the app reaches only through FM_SERVER.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Common.Controls;
using Common.Views;
using FM.Service;
using FMApp.Common.Views;
using FMApp.PreventiveMaintenance.Views;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 38, 39 and 42: the 3D viewer and its model filter, AR and BIM element info, the Android platform's services.</summary>
    public class PlatformTests
    {
        /// <summary>
        /// An environment variable holds for the whole process, not for the test's own copy of the
        /// app, so the test that sets it clears it again in a finally.
        /// </summary>
        const string DeniedPermissions = "ANDROID_DENIED_PERMISSIONS";

        /// <summary>Opens the Main Building's ground-floor plan and its 3D view, downloading the model.</summary>
        static void Open3D(Phone phone)
        {
            phone.OpenFloorPlan("Main Building");
            phone.WaitFor("ThreeD");
            // The answer is set before the tap that raises the download prompt, so that prompt is
            // answered with Download. The decline test instead waits for the prompt and answers it
            // afterwards.
            phone.Screen.Answer("Download");
            phone.Screen.Tap("ThreeD");
            // Views lists the elements of the shown 3D view, so this line appears only once the
            // downloaded model is loaded.
            phone.WaitFor(() => phone.Views.Contains("Air handling unit AHU-01 (element 50001)"), "the downloaded model's elements");
        }

        static void OpenAR(Phone phone)
        {
            Open3D(phone);
            // Continue confirms the AR prompt. The permission test uses the same two taps and is
            // refused after Continue.
            phone.Screen.Tap("AugmentedReality");
            phone.Screen.Tap("Continue");
            phone.WaitFor(() => phone.Screen.Page is ARPage && phone.Host.CameraInUse, "the AR page with the camera on");
        }

        /// <summary>Waits for the server's answer on the tapped element, which shows the button of the element's asset.</summary>
        static void WaitForTheAssetButton(Phone phone) => phone.WaitFor("assetBtn");

        /// <summary>The user taps the Air handling unit (element 50001 of the seed's model) in the page's 3D view.</summary>
        static void TapTheAirHandlingUnit(Phone phone) => phone.Do("touch element 50001");

        [Fact]
        public void The3DViewerNamesATappedElementAndOffersItsModes() => Phone.Run(phone =>
        {
            Open3D(phone);
            // The element is hit by its id through a touch command, not by a screen position.
            TapTheAirHandlingUnit(phone);
            phone.WaitFor("Air handling unit AHU-01");
            // Eye lists the model's filter categories, and picking one returns to the floor plan.
            phone.Screen.Tap("Eye");
            phone.WaitFor("Mechanical Equipment");
            phone.Screen.Tap("Mechanical Equipment");
            phone.WaitFor(() => phone.Screen.Page is DrawingPage, "the floor plan");
            Assert.Empty(phone.Host.Errors);
            // Restart keeps DataDir. The commands after it neither log in nor answer a download
            // prompt, so both the session and the model must come from what the app stored.
            phone.Restart();
            foreach (string command in new[] { "tap Locations", "tap View as list", "tap Main Building", "tap Ground floor", "tap ThreeD" })
                phone.Do(command);
            phone.WaitFor(() => phone.Views.Contains("Air handling unit AHU-01 (element 50001)"), "the model stored before");
        });

        [Fact]
        public void DecliningTheModelDownloadClosesThe3DView() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan("Main Building");
            phone.WaitFor("ThreeD");
            phone.Screen.Tap("ThreeD");
            // This is the download warning. Cancel must bring back the ThreeD button without the
            // Eye button or the loading label of an open 3D view.
            phone.WaitFor("Large amounts of data will be downloaded, and it is recommended to use Wi-Fi during the data transfer.");
            phone.Screen.Answer("Cancel");
            phone.WaitFor("ThreeD");
            Assert.False(phone.Screen.Shows("Eye"));
            Assert.False(phone.Screen.Shows("Loading 3D model"));
        });

        [Fact]
        public void AModelDownloadThatFailsSaysSoAndCloses3D() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan("Main Building");
            phone.WaitFor("ThreeD");
            // The server stops after the plan's data is loaded, so only the model download fails.
            // Dispose stops it again.
            phone.Server.Stop();
            phone.Screen.Answer("Download");
            phone.Screen.Tap("ThreeD");
            phone.WaitFor("An error occured while downloading drawing models. Please try again.");
            phone.Screen.Tap("OK");
            phone.WaitFor("ThreeD");
        });

        [Fact]
        public void AFloorPlanOfABuildingWithoutAModelOffersNo3D() => Phone.Run(phone =>
        {
            phone.OpenFloorPlan("Workshop");
            // With a timeout, Screen.WaitFor returns false if the text never shows. This test
            // waits three seconds and passes only if no ThreeD button appears in that time.
            Assert.False(phone.Screen.WaitFor("ThreeD", TimeSpan.FromSeconds(3)));
        });

        [Fact]
        public void ARShowsTheModelOverTheCameraAndATappedElementsBIMInfoToCopy() => Phone.Run(phone =>
        {
            OpenAR(phone);
            TapTheAirHandlingUnit(phone);
            WaitForTheAssetButton(phone);
            Assert.Contains("Air handling unit AHU-01", phone.Screen.Texts);
            phone.Screen.Tap("Info");
            phone.WaitFor(() => phone.Screen.Page is BIMElementPage, "the BIM element page");
            // Opening the BIM page must raise no dialog. The copy prompt appears only after the
            // property is tapped.
            Assert.Empty(phone.Screen.Dialogs);
            phone.Screen.Tap("Nordic Air");
            phone.Screen.Answer("Copy text");
            var clipboard = (ClipboardManager)phone.Host.Activity.GetSystemService(Context.ClipboardService);
            // PrimaryClip is null until something is copied, hence the ?. The copied text is the
            // property's name, a tab and its value.
            phone.WaitFor(() => clipboard.PrimaryClip?.GetItemAt(0).Text == "Manufacturer\tNordic Air", "the property copied to the clipboard");
        });

        [Fact]
        public void AWorkOrderCreatedInARIsPlacedOnTheTappedElementsAsset() => Phone.Run(phone =>
        {
            OpenAR(phone);
            TapTheAirHandlingUnit(phone);
            WaitForTheAssetButton(phone);
            phone.Screen.Tap("Create");
            phone.Screen.Answer("Work order");
            phone.WaitFor("New work order");
            phone.Screen.Type("Work order title", "Clean the filters");
            phone.Screen.Tap("Save");
            // The form only gets a title. Building part 601 and room 503 from the seed must
            // therefore come from the element tapped in AR.
            phone.WaitFor(() => phone.Demo.WorkOrders.Any(w => w.Name == "Clean the filters" && w.RelatedBuildingPartMasterID == 601 && w.RelatedRoomMasterID == 503),
                "the work order on the air handling unit on the server");
        });

        [Fact]
        public void ARIsRefusedWithoutTheCameraPermission() => Phone.Run(phone =>
        {
            Open3D(phone);
            // Set after Open3D so the 3D view still opens; only the camera request made for AR is
            // denied.
            Environment.SetEnvironmentVariable(DeniedPermissions, "android.permission.CAMERA");
            try
            {
                phone.Screen.Tap("AugmentedReality");
                phone.Screen.Tap("Continue");
                phone.WaitFor("AR needs access to the camera and an up-to-date ARCore.");
                // A refused AR start must not have opened the camera.
                Assert.False(phone.Host.CameraInUse);
            }
            finally
            {
                Environment.SetEnvironmentVariable(DeniedPermissions, null);
            }
        });

        [Fact]
        public void ABuildingPhotoChosenFromTheGalleryIsSavedOnTheServer() => Phone.Run(phone =>
        {
            // The GIF is written into the data folder and stands for the picture the user picks.
            string picture = phone.Gif("gallery.gif");
            phone.OpenBuilding("Workshop");
            phone.WaitFor("Take photo");
            phone.Screen.Tap("Take photo");
            phone.WaitFor("Choose photo");
            phone.Screen.Tap("Choose photo");
            // StartedActivities records the intents the app started. ActionGetContent is Android's
            // content-pick action, so this proves the gallery request was sent.
            phone.WaitFor(() => phone.Host.StartedActivities.Any(a => a.Intent.Action == Intent.ActionGetContent), "the gallery");
            // The return command hands the file back as that activity's result.
            phone.Do("return " + picture);
            phone.WaitFor("Save");
            phone.Screen.Tap("Save");
            // A FavoritePhotoMasterID above 0 means the server stored a photo for the building.
            phone.WaitFor(() => phone.Demo.Buildings.Single(b => b.Name == "Workshop").FavoritePhotoMasterID > 0, "the building's photo on the server");
        });

        [Fact]
        public void MarksDrawnOnAPhotoAreSentWithTheWorkOrder() => Phone.Run(phone =>
        {
            // A plain white picture makes the redaction easy to find by colour in the photo the
            // server receives.
            string picture = Path.Combine(phone.DataDir, "white.png");
            using (var white = new SKBitmap(64, 48))
            {
                white.Erase(SKColors.White);
                File.WriteAllBytes(picture, white.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            phone.LogIn();
            phone.Screen.Tap("AddFAB");
            phone.WaitFor("Add photo");
            phone.Screen.Tap("Add photo");
            phone.Do("return " + picture);
            phone.WaitFor("PhotoView");
            phone.Screen.Tap("PhotoView");
            phone.WaitFor(() => phone.Views.Any(v => v.StartsWith("photo ")), "the photo to mark");
            // The user redacts the photo's upper left quarter: a drag from its corner to its centre.
            var at = Regex.Match(phone.Views.First(v => v.StartsWith("photo ")), @" at (\d+),(\d+) (\d+),(\d+)").Groups;
            // Views prints the photo's screen bounds as "at left,top right,bottom". For example,
            // "at 0,200 640,680" gives a drag from 0,200 to the centre 320,440.
            int left = int.Parse(at[1].Value), top = int.Parse(at[2].Value), right = int.Parse(at[3].Value), bottom = int.Parse(at[4].Value);
            phone.Do($"drag Photo {left},{top} {(left + right) / 2},{(top + bottom) / 2}");
            phone.WaitFor(() => phone.Views.Any(v => v.Contains("marks: Redact")), "the redaction");
            // Text mode opens a text editor; a tap beside it makes its text a mark.
            phone.Screen.Tap("Text");
            phone.Screen.Type("Photo", "Leak");
            // A drag that starts and ends at the same point acts as a tap at the photo's corner,
            // outside the text editor, which turns "Leak" into the second mark.
            phone.Do($"drag Photo {left},{top} {left},{top}");
            phone.WaitFor(() => phone.Views.Any(v => v.Contains("marks: Redact, Text \"Leak\"")), "the text");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => phone.Screen.Page is EditWorkOrderPage, "the work order form");
            phone.Screen.Type("Work order title", "Leaking pump");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => phone.Demo.WorkOrders.Any(w => w.Name == "Leaking pump" && w.Log.Any(l => l.PhotoMasterIDs.Any())), "the work order's photo on the server");
            // Single requires exactly one photo across the work order's log entries.
            int sent = phone.Demo.WorkOrders.Single(w => w.Name == "Leaking pump").Log.SelectMany(l => l.PhotoMasterIDs).Single();
            using var photo = SKBitmap.Decode(phone.Demo.Photos.Single(p => p.MasterID == sent).Data);
            // Pixels are picked as fractions of the size, so the checks hold even if the photo is
            // scaled. For 64x48 they are (8,6), inside the redacted quarter, and (56,42), in the
            // untouched rest.
            Assert.True(photo.GetPixel(photo.Width / 8, photo.Height / 8).Red < 64, "the redacted quarter is black");
            Assert.True(photo.GetPixel(photo.Width * 7 / 8, photo.Height * 7 / 8).Red > 192, "the rest stays white");
        });
    }
}
