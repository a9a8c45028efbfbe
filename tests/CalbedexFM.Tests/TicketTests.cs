using System;
using System.Linq;
using Common.Controls.FAB;
using Common.Views;
using FM.Service;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 15-20: QR check-in/out, PDF report, tickets, helpdesk requests, the outbox, offline use.</summary>
    public class TicketTests
    {
        static FMServer.Customer Demo(Phone phone) => phone.Server.Store.FindCustomer("4711");

        static string RoomCode(int room, int building) => $"v2||4711||{(int)CalbedexFmObjectTypeEnum.Room}||{room}||{building}||Office||1.01";

        /// <summary>Logs in, opens the work-orders folder and the item in it whose text is given.</summary>
        static void Open(Phone phone, string folder, string item)
        {
            phone.LogIn();
            phone.WaitFor(folder);
            phone.Screen.Tap(folder);
            phone.WaitFor(item);
            phone.Screen.Tap(item);
            phone.WaitFor("History");
        }

        /// <summary>Taps the report's reply button and the action in the sheet it opens.</summary>
        static void Reply(Phone phone, string action)
        {
            phone.Host.Invoke(() => phone.Screen.Tap(phone.Screen.Page.Descendants().OfType<FloatingActionButton>().Single(b => b.IsVisible)));
            phone.WaitFor(action);
            phone.Screen.Tap(action);
        }

        static void Scan(Phone phone, string code)
        {
            phone.WaitFor(() => phone.Screen.Page is ScanQRPage, "the QR scanner");
            phone.Screen.Tap("Enter code");
            phone.Screen.Answer(code);
        }

        [Fact]
        public void CheckingInAndOutByQrAddsTheTimeToTheWorkOrder() => Phone.Run(phone =>
        {
            Open(phone, "My new work orders", "Replace filters in AHU-01");
            Reply(phone, "Check in or out with QR code");
            Scan(phone, RoomCode(503, 201));
            phone.WaitFor("Checked in");
            phone.Screen.Tap("OK");
            phone.Host.Invoke(() => MR.Gestures.GestureHost.SendTap((MR.Gestures.IGestureAwareControl)phone.Screen.Find("Scan to stop time").Parent.Parent, Point.Zero));
            Scan(phone, RoomCode(503, 201));
            phone.WaitFor("Checked out");
            phone.Screen.Tap("Add the time to the work order");
            phone.WaitFor(() => Demo(phone).WorkOrders.Single(w => w.MasterID == 701).Log.Any(l => l.Title == "Time registered by"), "the time on the server");
        });

        [Fact]
        public void DownloadingTheReportShowsThePdf() => Phone.Run(phone =>
        {
            Open(phone, "My new work orders", "Replace filters in AHU-01");
            Reply(phone, "Download PDF report");
            phone.WaitFor("Download report");
            phone.Screen.Answer("For internal");
            phone.WaitFor(() => phone.Screen.Page is PDFViewerPage, "the PDF viewer");
            Assert.Contains(Demo(phone).Files, f => f.Kind == "report" && f.Name == "WO-701 Replace filters in AHU-01.pdf");
        });

        [Fact]
        public void EditingATicketSendsTheChange() => Phone.Run(phone =>
        {
            Open(phone, "New tickets", "Bo Larsen - The classroom smells stuffy after lunch.");
            phone.Screen.Tap("Edit");
            phone.WaitFor("The classroom smells stuffy after lunch.");
            phone.Screen.Type("The classroom smells stuffy after lunch.", "Stuffy all day.");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => Demo(phone).Tickets.Single(t => t.MasterID == 754).Description == "Stuffy all day.", "the change on the server");
        });

        [Fact]
        public void DeletingATicketRemovesItFromTheServer() => Phone.Run(phone =>
        {
            Open(phone, "New tickets", "Bo Larsen - The classroom smells stuffy after lunch.");
            Reply(phone, "Delete ticket");
            phone.WaitFor("Action executed");
            phone.Screen.Answer("OK");
            phone.WaitFor(() => Demo(phone).Tickets.All(t => t.MasterID != 754), "the ticket gone from the server");
        });

        [Fact]
        public void RegisteringAHelpdeskRequestOnAScannedRoomMakesATicket() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Screen.Tap("QR");
            Scan(phone, RoomCode(504, 201));
            phone.WaitFor("Register helpdesk");
            phone.Screen.Tap("Register helpdesk");
            phone.WaitFor("Select topic");
            phone.WaitFor("Indoor climate");
            phone.Screen.Tap("Indoor climate");
            phone.WaitFor("Description");
            phone.Screen.Type("Description", "The radiator is cold.");
            phone.Screen.Tap("Send");
            phone.WaitFor(() => Demo(phone).Tickets.Any(t => t.Description == "The radiator is cold." && t.TopicMasterID == 771 && t.RelatedRoomMasterID == 504), "the ticket on the server");
        });
    }
}
