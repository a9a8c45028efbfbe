/*
 * Exercise the work-orders tab, mostly with the user LogIn signs in by default and once with an
 * external executor. The tests cover folder counts and the tab badge, searching, sorting and
 * filtering a folder's list, the report, new and edited work orders, repetition plans, and the
 * actions Start, Reject, external approval and time registration. Helpers open a folder or a
 * report and choose an action. Results are read from the texts on screen or from phone.Demo, the
 * server's data.
 */
using System;
using System.Linq;
using FMServer;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 8-14: the work-orders tab, its folders and lists, the report, editing, repetition and actions.</summary>
    public class WorkOrderTests
    {
        static void OpenFolder(Phone phone, string folder, string item)
        {
            phone.WaitFor(folder);
            phone.Screen.Tap(folder);
            phone.WaitFor(item);
        }

        static void OpenReport(Phone phone, string folder, string item)
        {
            OpenFolder(phone, folder, item);
            phone.Screen.Tap(item);
            // "History" shows once the report has loaded.
            phone.WaitFor("History");
        }

        static void ChooseAction(Phone phone, string action)
        {
            // The actions button takes a tap within half a second of the last as a double tap: the user taps again.
            phone.WaitFor(() =>
            {
                // Each poll taps the reply button again only while the report is showing it, and
                // the wait stops as soon as the action can be found.
                if (phone.Screen.Page is FMApp.PreventiveMaintenance.Views.PMReportPage && phone.Screen.Shows("ReplyButton"))
                    phone.Screen.Tap("ReplyButton");
                return phone.Screen.Find(action) != null;
            }, action);
            phone.Screen.Tap(action);
        }

        static string Count(Phone phone, string folder)
        {
            var texts = phone.Screen.Texts.ToList();
            // A folder's count is the text right after its name on screen. If the name were
            // absent, IndexOf would give -1 and the first text on screen would be returned.
            return texts[texts.IndexOf(folder) + 1];
        }

        /// <summary>
        /// FirstOrDefault gives null when the server has no such work order, which is why the waits
        /// on new work orders use null-conditional access.
        /// </summary>
        static WorkOrder Stored(Phone phone, int id) => phone.Demo.WorkOrders.FirstOrDefault(w => w.MasterID == id);

        static WorkOrder StoredNamed(Phone phone, string name) => phone.Demo.WorkOrders.FirstOrDefault(w => w.Name == name);

        [Fact]
        public void TheWorkOrdersTabShowsItsFoldersWithCountsAndBadge() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.WaitFor("My new work orders");
            // The 3 new work orders and 2 new tickets add up to the badge's 5 on the Work orders
            // tab.
            Assert.Equal("3", Count(phone, "My new work orders"));
            Assert.Equal("2", Count(phone, "New tickets"));
            Assert.Contains("badge Work orders: 5", phone.Views);
        });

        [Fact]
        public void AFolderListsItsItemsAndTheSearchNarrowsThem() => Phone.Run(phone =>
        {
            phone.LogIn();
            OpenFolder(phone, "My new work orders", "Replace filters in AHU-01");
            Assert.True(phone.Screen.Shows("Replace the broken window in 1.01"));
            phone.Screen.Type("Search", "window");
            // The wait lasts until the list is narrowed; the matching item must then still be
            // listed.
            phone.WaitFor(() => !phone.Screen.Shows("Replace filters in AHU-01"), "the search's result");
            Assert.True(phone.Screen.Shows("Replace the broken window in 1.01"));
        });

        [Fact]
        public void AWorkOrderReportShowsItsDetailsAndHistory() => Phone.Run(phone =>
        {
            phone.LogIn();
            OpenReport(phone, "My new work orders", "Replace filters in AHU-01");
            Assert.Equal("Work order WO-701", phone.Screen.Title);
            foreach (string text in new[] { "Preventive", "AHU-01 Air handling unit", "Every 3 months on day 5, starting 05-01-2026, 1 day to complete", "Created by Anna Jensen" })
                Assert.True(phone.Screen.Shows(text), text);
            // Pulled down, the report shows what the server holds now.
            Stored(phone, 701).Description = "Replace the filters and the belt.";
            // The description was changed only on the server, so the report can show it only after
            // the pull.
            phone.Screen.Pull();
            phone.WaitFor("Replace the filters and the belt.");
        });

        [Fact]
        public void ANewWorkOrderFromAFolderIsSavedOnTheServerWithItsProperties() => Phone.Run(phone =>
        {
            phone.LogIn();
            OpenFolder(phone, "My new work orders", "Replace filters in AHU-01");
            phone.Screen.Tap("AddFAB");
            // "Access code" appears once the form is built; its value is stored as layer field 905
            // of the new work order.
            phone.WaitFor("Access code");
            phone.Screen.Type("Work order title", "Oil the entrance door");
            phone.Screen.Type("Description", "It squeaks.");
            phone.Screen.Type("Access code", "1234#");
            phone.Screen.Tap("Save");
            // Neither the work order nor its layer data exists at first, so both are read with
            // null-conditional steps and the wait ends once both are on the server.
            phone.WaitFor(() => StoredNamed(phone, "Oil the entrance door")?.WorkOrderLayerData?.Any(d => d.LayerFieldMasterID == 905 && d.TextValue == "1234#") == true, "the new work order on the server");
            Assert.Equal("It squeaks.", StoredNamed(phone, "Oil the entrance door").Description);
            // A work order created from this folder gets the Preventive type.
            Assert.Equal(FM.Service.WorkOrderTypeEnum.Preventive, StoredNamed(phone, "Oil the entrance door").Type);
        });

        [Fact]
        public void AWeeklyRepetitionIsDescribedAndSaved() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.WaitFor("My new work orders");
            phone.Screen.Tap("AddFAB");
            phone.WaitFor("Repetition");
            phone.Screen.Type("Work order title", "Sweep the yard");
            // Choosing Weekly for the plan gives a description naming Monday and, after
            // "starting", the start date.
            phone.Screen.Tap("Repetition");
            phone.WaitFor("Interval type");
            phone.Screen.Tap("Interval type");
            phone.Screen.Answer("Weekly");
            phone.WaitFor(() => phone.Screen.Texts.Any(t => t.StartsWith("Every week on Monday, starting ")), "the plan's description");
            // The first Save and OK keep the plan and return to the new work order's form, which
            // then shows the plan's description; the second pair saves the work order itself.
            phone.Screen.Tap("Save");
            phone.Screen.Answer("OK");
            phone.WaitFor(() => phone.Screen.Title == "New work order" && phone.Screen.Texts.Any(t => t.StartsWith("Every week on Monday, starting ")), "the plan's description on the form");
            phone.Screen.Tap("Save");
            phone.Screen.Answer("OK");
            phone.WaitFor(() => StoredNamed(phone, "Sweep the yard")?.PreventivePlanMobile != null, "the new work order with its plan on the server");
            var stored = StoredNamed(phone, "Sweep the yard");
            Assert.Equal(FM.Service.PlanIntervalMobileTypeEnum.Week, stored.PreventivePlanMobile.IntervalType);
            // The new work order's end date equals its plan's start date.
            Assert.Equal(stored.PreventivePlanMobile.StartDateUTC, stored.EndDate);
            // The folder counts update: Open work orders reaches 9 once the new one is included,
            // and Overdue work orders is then 1.
            phone.WaitFor(() => Count(phone, "Open work orders") == "9", "the new work order counted");
            Assert.Equal("1", Count(phone, "Overdue work orders"));
        });

        [Fact]
        public void StartingARequestedWorkOrderFromItsReport() => Phone.Run(phone =>
        {
            phone.LogIn();
            OpenReport(phone, "My new work orders", "Replace the broken window in 1.01");
            // Start is offered for the requested WO-707. Afterwards the report shows "In progress"
            // and the server holds InProgress.
            ChooseAction(phone, "Start");
            phone.WaitFor("The work order has been started.");
            phone.Screen.Answer("OK");
            phone.WaitFor("In progress");
            Assert.Equal(FM.Service.WorkOrderStatusEnum.InProgress, Stored(phone, 707).Status);
        });

        [Fact]
        public void RejectingAWorkOrderTakesANote() => Phone.Run(phone =>
        {
            phone.LogIn();
            OpenReport(phone, "My started work orders", "Clear the gutters of the school");
            // Reject asks for a note. The server stores the note as the text of the last log
            // entry, with the status Rejected.
            ChooseAction(phone, "Reject");
            phone.WaitFor("Note");
            phone.Screen.Type("Note", "The school has its own caretaker.");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => Stored(phone, 709).Status == FM.Service.WorkOrderStatusEnum.Rejected, "the rejection on the server");
            Assert.Equal("The school has its own caretaker.", Stored(phone, 709).Log.Last().Text);
        });

        [Fact]
        public void AnExternalExecutorApprovesTheOrderWithADateAndRegistersTime() => Phone.Run(phone =>
        {
            // Logs in to customer alias "demo" as an external executor, who has a folder of their
            // company's work orders.
            phone.LogIn("demo", "carl.nielsen@service.example");
            OpenReport(phone, "My company's work orders", "Service ventilation in the workshop");
            ChooseAction(phone, "External approve order");
            phone.WaitFor("Execution date");
            // The date is picked as text in yyyy-MM-dd, three days from today, and compared on the
            // server by date only.
            phone.Screen.Pick("Execution date", System.DateTime.Today.AddDays(3).ToString("yyyy-MM-dd"));
            phone.Screen.Tap("Save");
            phone.WaitFor("Ordered approved by external");
            ChooseAction(phone, "Add time consumption");
            phone.WaitFor("Time spent");
            // "1:30" is read as hours and minutes: 1 × 60 + 30 = 90 minutes, the value the server
            // must register.
            phone.Screen.Type("Time spent", "1:30");
            phone.Screen.Type("Description", "Filters changed.");
            phone.Screen.Tap("Save");
            phone.WaitFor(() => Stored(phone, 703).MinutesRegistered == 90, "the time on the server");
            Assert.Equal("Filters changed.", Stored(phone, 703).Log.Last().Text);
            Assert.Equal(System.DateTime.Today.AddDays(3), Stored(phone, 703).ExecutionDate.Date);
        });

        [Fact]
        public void AnEditSavedOfflineWaitsInTheOutboxAndIsSentWhenOnline() => Phone.Run(phone =>
        {
            phone.LogIn();
            OpenReport(phone, "My new work orders", "Replace filters in AHU-01");
            phone.Screen.Tap("Edit");
            // The asset's text shows once the form has loaded, and only then is the connection
            // cut.
            phone.WaitFor(() => phone.Screen.Texts.Any(t => t.StartsWith("AHU-01 Air handling unit")), "the work order's asset");
            phone.Do("offline");
            try
            {
                phone.Screen.Type("Description", "Bag filters F9 now.");
                phone.Screen.Tap("Save");
                phone.Screen.Answer("OK");
                phone.WaitFor(() => phone.Screen.Page is FMApp.PreventiveMaintenance.Views.PMReportPage, "the report");
                phone.Screen.Back();
                phone.Screen.Back();
                phone.WaitFor("Outbox");
                var texts = phone.Screen.Texts.ToList();
                // The count beside Outbox is 1, for the edit, while the server still holds the old
                // description.
                Assert.Equal("1", texts[texts.IndexOf("Outbox") + 1]);
                Assert.Equal("Replace bag filters F7 and check the belt.", Stored(phone, 701).Description);
            }
            finally
            {
                phone.Do("online");
            }
            phone.WaitFor(() => Stored(phone, 701).Description == "Bag filters F9 now.", "the edit on the server");
            // Once the edit is sent, the Outbox entry leaves the page.
            phone.WaitFor(() => !phone.Screen.Shows("Outbox"), "the outbox emptied");
        });

        [Fact]
        public void ANewWorkOrderWithoutATitleIsNotSaved() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.WaitFor("My new work orders");
            phone.Screen.Tap("AddFAB");
            phone.WaitFor("New work order");
            phone.Screen.Tap("Save");
            phone.WaitFor("Missing fields");
            // The dialog names the missing field at its end, and the server still has its 9 work
            // orders.
            Assert.EndsWith("Work order title", phone.Screen.Dialogs.Single().Message);
            Assert.Equal(9, phone.Demo.WorkOrders.Count);
        });

        [Fact]
        public void TheSortButtonReversesTheListAndTheDeadlineFilterKeepsTheOverdueOrTheDueToday() => Phone.Run(phone =>
        {
            // Setting WO-701's end date to noon today makes it the item the second deadline
            // choice, due today, keeps.
            Stored(phone, 701).EndDate = DateTime.Today.AddHours(12);
            phone.LogIn();
            OpenFolder(phone, "My section's work orders", "Repaint classroom A");
            int first() => phone.Screen.Texts.ToList().IndexOf("Check radiator valve in office 1.01");
            int last() => phone.Screen.Texts.ToList().IndexOf("Repaint classroom A");
            // The starting order is read from the positions of two items, whichever direction the
            // list starts in.
            bool ascending = first() < last();
            phone.Screen.Tap("SwapVertical");
            // This reads (first() < last()) != ascending, which is true once the two items have
            // swapped places.
            phone.WaitFor(() => first() < last() != ascending, "the list in reverse order");
            phone.Screen.Tap("FilterSelected");
            phone.WaitFor("Deadline filter");
            phone.Screen.Tap("Deadline filter");
            phone.Screen.Answer("Overdue");
            phone.Screen.Tap("Apply");
            phone.WaitFor(() => !phone.Screen.Shows("Repaint classroom A"), "the filtered list");
            Assert.True(phone.Screen.Shows("Check radiator valve in office 1.01"));
            // The Overdue filter leaves only the radiator valve item, counted as one result.
            Assert.True(phone.Screen.Shows("1 results"));
            // The filter button takes a tap within half a second of the last as a double tap: the user taps again.
            phone.WaitFor(() =>
            {
                if (phone.Screen.Shows("FilterSelected"))
                    phone.Screen.Tap("FilterSelected");
                // Each attempt waits up to a second for the filter page before tapping again, so
                // two taps are never within half a second.
                return phone.Screen.WaitFor("Deadline filter", TimeSpan.FromSeconds(1));
            }, "the filter page");
            phone.Screen.Tap("Deadline filter");
            // The sheet offers "all", then the work due today
            phone.WaitFor(() => phone.Screen.Dialogs.Any(), "the deadline choices");
            // Buttons[1] is the second choice on the latest sheet, the work due today.
            phone.Screen.Answer(phone.Screen.Dialogs.Last().Buttons[1]);
            phone.Screen.Tap("Apply");
            // Only AHU-01, due today, remains; the overdue item is filtered out.
            phone.WaitFor(() => phone.Screen.Shows("Replace filters in AHU-01") && !phone.Screen.Shows("Check radiator valve in office 1.01"), "the work order due today");
            Assert.True(phone.Screen.Shows("1 results"));
        });

        [Fact]
        public void AReportOfAWorkOrderGoneFromTheServerCannotBeLoaded() => Phone.Run(phone =>
        {
            phone.LogIn();
            OpenFolder(phone, "My new work orders", "Replace filters in AHU-01");
            // WO-701 is removed from the server after the list is shown, so the tap asks for data
            // that is no longer there.
            phone.Demo.WorkOrders.Remove(Stored(phone, 701));
            phone.Screen.Tap("Replace filters in AHU-01");
            phone.WaitFor("The data could not be loaded");
            // The report never loaded, so its History section does not show.
            Assert.False(phone.Screen.Shows("History"));
        });
    }
}
