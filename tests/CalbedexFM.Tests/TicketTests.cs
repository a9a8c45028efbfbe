/*
 * Xunit tests that drive the app on a simulated phone through work orders, tickets, QR scans,
 * helpdesk requests, reports, the outbox and offline use. Helpers build QR codes for rooms, open
 * reports and send actions from the reply sheet. Results are checked in the demo server's data,
 * which some tests change first to set up a case, such as a closed work order or a field default.
 * Tests that go offline switch back online in a finally block, so the outbox can be sent and later
 * tests start connected.
 */
using System;
using System.Linq;
using Common.Views;
using FM.Service;
using Xamarin.Forms;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 15-20: QR check-in/out, PDF report, tickets, helpdesk requests, the outbox, offline use.</summary>
    public class TicketTests
    {
        /// <summary>
        /// The fields are joined by "||", so RoomCode(503, 201) gives "v2||4711||&lt;room type
        /// value&gt;||503||201||Office||1.01", with the room and building IDs in the fourth and
        /// fifth fields.
        /// </summary>
        static string RoomCode(int room, int building) => $"v2||4711||{(int)CalbedexFmObjectTypeEnum.Room}||{room}||{building}||Office||1.01";

        /// <summary>Opens the work-orders folder and the item in it whose text is given.</summary>
        static void Open(Phone phone, string folder, string item)
        {
            phone.WaitFor(folder);
            phone.Screen.Tap(folder);
            phone.WaitFor(item);
            phone.Screen.Tap(item);
            // The report's "History" section showing is taken as the sign that the item's report
            // is open.
            phone.WaitFor("History");
        }

        /// <summary>Taps the report's reply button and the action in the sheet it opens.</summary>
        static void Reply(Phone phone, string action)
        {
            phone.Screen.Tap("ReplyButton");
            phone.WaitFor(action);
            phone.Screen.Tap(action);
        }

        /// <summary>
        /// Single throws if the demo data holds no work order with that ID, or more than one.
        /// </summary>
        static FMServer.WorkOrder WorkOrder(Phone phone, int id) => phone.Demo.WorkOrders.Single(w => w.MasterID == id);

        /// <summary>Starts the requested work order WO-707 from its report and goes back to the work-orders page.</summary>
        static void StartWorkOrder707(Phone phone)
        {
            // Started offline, this goes to the outbox, and the confirmation still shows before
            // the two Backs.
            Reply(phone, "Start");
            phone.WaitFor("The work order has been started.");
            phone.Screen.Answer("OK");
            phone.Screen.Back();
            phone.Screen.Back();
        }

        static void OpenOutbox(Phone phone)
        {
            phone.WaitFor("Outbox");
            phone.Screen.Tap("Outbox");
            phone.WaitFor(() => phone.Screen.Page is FMApp.PreventiveMaintenance.Views.PMOutboxPage, "the outbox");
            // The wait is for WO-707's title, the item every outbox test puts there.
            phone.WaitFor("Replace the broken window in 1.01");
        }

        static void Scan(Phone phone, string code)
        {
            phone.WaitFor(() => phone.Screen.Page is ScanQRPage, "the QR scanner");
            // The scan is only sent once the scanner page is open, so the code isn't lost.
            phone.Do("camera qr " + code);
        }

        /// <summary>Scans office 1.01 from the work-orders page and sends a helpdesk request on the topic.</summary>
        static void RegisterHelpdeskOnOffice(Phone phone, string topic, string description)
        {
            phone.LogIn();
            // The topic list is filled once, from the topics the app fetches after the login.
            phone.WaitFor(() => FM.Common.Caching.TopicCache.Instance.GetTopic(774) != null, "the topics fetched");
            phone.Screen.Tap("QR");
            Scan(phone, RoomCode(504, 201));
            phone.WaitFor("Register helpdesk");
            phone.Screen.Tap("Register helpdesk");
            phone.WaitFor("Select topic");
            phone.WaitFor(topic);
            phone.Screen.Tap(topic);
            phone.WaitFor("Description");
            phone.Screen.Type("Description", description);
            phone.Screen.Tap("Send");
        }

        [Fact]
        public void CheckingInAndOutByQrAddsTheTimeToTheWorkOrder() => Phone.Run(phone =>
        {
            phone.LogIn();
            Open(phone, "My new work orders", "Replace filters in AHU-01");
            Reply(phone, "Check in or out with QR code");
            // Scanning the same room twice turns the first scan into a check-in and the second
            // into a check-out.
            Scan(phone, RoomCode(503, 201));
            phone.WaitFor("Checked in");
            phone.Screen.Tap("OK");
            phone.Screen.Tap("Scan to stop time");
            Scan(phone, RoomCode(503, 201));
            phone.WaitFor("Checked out");
            phone.Screen.Tap("Add the time to the work order");
            // Adding the time shows up as a "Time registered by" entry in work order 701's log on
            // the server.
            phone.WaitFor(() => WorkOrder(phone, 701).Log.Any(l => l.Title == "Time registered by"), "the time on the server");
        });

        [Fact]
        public void CheckingInWithACodeFromAnotherBuildingIsRefused() => Phone.Run(phone =>
        {
            phone.LogIn();
            Open(phone, "My new work orders", "Replace filters in AHU-01");
            Reply(phone, "Check in or out with QR code");
            // The code names room 507 in building 203, unlike the room 503 of building 201 scanned
            // in the check-in test, and it is refused without starting time.
            Scan(phone, RoomCode(507, 203));
            phone.WaitFor("Invalid QR code");
            Assert.False(phone.Screen.Shows("Scan to stop time"));
        });

        [Fact]
        public void DownloadingTheReportShowsThePdf() => Phone.Run(phone =>
        {
            phone.LogIn();
            Open(phone, "My new work orders", "Replace filters in AHU-01");

            // Without a connection the popup says the download failed, until it is cancelled
            phone.Do("offline");
            Reply(phone, "Download PDF report");
            phone.WaitFor("Download report");
            phone.Screen.Answer("For internal");
            phone.WaitFor("Download failed");
            // Cancelling must close the failure popup, and going online and back leaves the report
            // to be opened again.
            phone.Screen.Tap("Cancel");
            phone.WaitFor(() => !phone.Screen.Shows("Download failed"), "the popup closed");
            phone.Do("online");
            phone.Do("back");

            phone.Screen.Tap("Replace filters in AHU-01");
            phone.WaitFor("History");
            Reply(phone, "Download PDF report");
            phone.WaitFor("Download report");
            phone.Screen.Answer("For internal");
            phone.WaitFor(() => phone.Screen.Page is PDFViewerPage, "the PDF viewer");
            // The report is stored on the server under the work order's number and title.
            Assert.Contains(phone.Demo.Files, f => f.Kind == "report" && f.Name == "WO-701 Replace filters in AHU-01.pdf");
        });

        [Fact]
        public void EditingATicketSendsTheChange() => Phone.Run(phone =>
        {
            // T-754 is kept not urgent, where a ticket is urgent by default
            phone.Demo.LayerFields.Single(f => f.MasterID == 904).DefaultValue = "true";
            phone.Demo.Tickets.Single(t => t.MasterID == 754).LayerData.Add(new LayerFieldInstanceMobile { LayerFieldMasterID = 904, LayerFieldType = LayerFieldTypeEnum.TYPE_BOOLEAN, BoolValue = false });
            phone.LogIn();
            Open(phone, "New tickets", "Bo Larsen - The classroom smells stuffy after lunch.");
            phone.Screen.Tap("Edit");
            phone.WaitFor("The classroom smells stuffy after lunch.");
            phone.Screen.Type("The classroom smells stuffy after lunch.", "Stuffy all day.");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => phone.Demo.Tickets.Single(t => t.MasterID == 754).Description == "Stuffy all day.", "the change on the server");
            // The field stays false after the save, so editing the description does not reset it
            // to the default of true.
            Assert.False(phone.Demo.Tickets.Single(t => t.MasterID == 754).LayerData.Single(d => d.LayerFieldMasterID == 904).BoolValue);
        });

        [Fact]
        public void DeletingATicketRemovesItFromTheServer() => Phone.Run(phone =>
        {
            phone.LogIn();
            Open(phone, "New tickets", "Bo Larsen - The classroom smells stuffy after lunch.");
            Reply(phone, "Delete ticket");
            phone.WaitFor("Action executed");
            phone.Screen.Answer("OK");
            // The ticket is gone once no ticket on the server has ID 754.
            phone.WaitFor(() => phone.Demo.Tickets.All(t => t.MasterID != 754), "the ticket gone from the server");
        });

        [Fact]
        public void DeletingATicketInItsEditFormClosesTheFormAndTheReport() => Phone.Run(phone =>
        {
            phone.LogIn();
            Open(phone, "New tickets", "Bo Larsen - The classroom smells stuffy after lunch.");
            phone.Screen.Tap("Edit");
            phone.WaitFor("Delete");
            phone.Screen.Tap("Delete");
            phone.Screen.Answer("Delete");
            phone.WaitFor(() => phone.Demo.Tickets.All(t => t.MasterID != 754), "the ticket gone from the server");
            // Deleting from the form closes both the form and the report, back to the ticket list.
            phone.WaitFor(() => phone.Screen.Page is FMApp.PreventiveMaintenance.Views.WorkOrderListPage, "the list of tickets");
        });

        [Fact]
        public void RegisteringAHelpdeskRequestOnAScannedRoomMakesATicket() => Phone.Run(phone =>
        {
            RegisterHelpdeskOnOffice(phone, "Indoor climate", "The radiator is cold.");
            // The ticket carries the chosen topic's ID, 771, and room 504 from the scanned code.
            phone.WaitFor(() => phone.Demo.Tickets.Any(t => t.Description == "The radiator is cold." && t.TopicMasterID == 771 && t.RelatedRoomMasterID == 504), "the ticket on the server");
        });

        [Fact]
        public void ATicketOnATopicThatNeedsAPhotoIsNotSentWithoutOne() => Phone.Run(phone =>
        {
            RegisterHelpdeskOnOffice(phone, "Broken equipment", "The lamp flickers.");
            phone.WaitFor("A photo is required!");
            // The required-photo message shows, and no ticket with the description reaches the
            // server.
            Assert.DoesNotContain(phone.Demo.Tickets, t => t.Description == "The lamp flickers.");
        });

        [Fact]
        public void AnActionTakenOfflineWaitsInTheOutboxUntilTheConnectionReturns() => Phone.Run(phone =>
        {
            phone.LogIn();
            Open(phone, "My new work orders", "Replace the broken window in 1.01");
            phone.Do("offline");
            try
            {
                StartWorkOrder707(phone);
                OpenOutbox(phone);
                // While offline the action only waits in the outbox, so the server still shows
                // Requested.
                Assert.Equal(WorkOrderStatusEnum.Requested, WorkOrder(phone, 707).Status);
            }
            finally
            {
                phone.Do("online");
            }
            // Back online, the outbox sends its actions, and WO-707 becomes InProgress.
            phone.WaitFor("The outbox is empty");
            Assert.Equal(WorkOrderStatusEnum.InProgress, WorkOrder(phone, 707).Status);
        });

        [Fact]
        public void ARefusedActionKeepsItsErrorInTheOutboxAndCanBeResent() => Phone.Run(phone =>
        {
            phone.LogIn();
            Open(phone, "My new work orders", "Replace the broken window in 1.01");
            // Marking the work order Completed on the server makes the start action fail, so its
            // error stays in the outbox.
            WorkOrder(phone, 707).Status = WorkOrderStatusEnum.Completed;
            StartWorkOrder707(phone);
            OpenOutbox(phone);
            phone.WaitFor("Work order WO-707 is closed");
            // With the status set back to Requested, the pull resends the action, which now
            // succeeds.
            WorkOrder(phone, 707).Status = WorkOrderStatusEnum.Requested;
            phone.Do("pull");
            phone.WaitFor("The outbox is empty");
            Assert.Equal(WorkOrderStatusEnum.InProgress, WorkOrder(phone, 707).Status);
        });

        [Fact]
        public void WorkOrdersPreparedForOfflineUseOpenWithoutAConnection() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Screen.Tap("More");
            phone.Screen.Tap("Fetch PM for offline use");
            phone.WaitFor(() => phone.Screen.Dialogs.Any(d => d.Message.StartsWith("The work orders and tickets of the folders marked for offline use")), "the explanation");
            phone.Screen.Answer("Download");
            phone.WaitFor("Project prepared for offline use");
            phone.Screen.Answer("OK");
            phone.Screen.Tap("Work orders");
            phone.Screen.Tap("My new work orders");
            phone.WaitFor("Replace the broken window in 1.01");
            // Opening the folder once while online confirms the download, and going back frees the
            // list to be reopened offline.
            phone.Do("back");
            phone.Do("offline");
            try
            {
                phone.Screen.Tap("My new work orders");
                phone.WaitFor("Replace the broken window in 1.01");
                phone.Screen.Tap("Replace the broken window in 1.01");
                // The report's requester line showing offline proves the work order was stored for
                // offline use.
                phone.WaitFor("Requested by Anna Jensen");
            }
            finally
            {
                phone.Do("online");
            }
        });
    }
}
