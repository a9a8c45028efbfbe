/*
 * Exercises the realm login, e-mail login, forgot password and external web login, then the
 * session after login: the More tab, logout, app links, push notifications, version support and
 * offline saving. Each test runs in Phone.Run, so UserData and the other statics its assertions
 * read belong to that test's fresh copy of the app. Server.Store shows what actually reached the
 * server. OpenRealmLogin is the entry to the realm tests, and LogInOnRealm and SignInOnTheWebPage
 * continue from it. The other tests log in to the demo customer through Phone.LogIn.
 */
using System.Linq;
using Common.Models;
using Common.Views;
using FM.Common.Views;
using FMApp.Common.Views;
using FMApp.PreventiveMaintenance.Views;
using WindowsAzure.Messaging;
using Xamarin.Forms;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 4-7: realm login and forgot password, external login, the More tab, app links and push; job 1's connectivity.</summary>
    public class SessionTests
    {
        /// <summary>
        /// This customer leads to the SSO login page, while "demo" leads to LoginPage.
        /// </summary>
        static void OpenRealmLogin(Phone phone)
        {
            phone.Screen.Type("Customer", "harbour");
            phone.Screen.Tap(">");
            phone.WaitFor(() => phone.Screen.Page is SSOLoginPage, "the realm login page");
        }

        static void LogInOnRealm(Phone phone, string email)
        {
            OpenRealmLogin(phone);
            phone.Screen.Type("E-mail", email);
            phone.Screen.Type("Password", "any password");
            // The button here is "Login", not the "Log in" of the e-mail page.
            phone.Screen.Tap("Login");
        }

        /// <summary>
        /// Reads the server's copy by MasterID; First throws if no work order has that ID.
        /// </summary>
        static string DescriptionOnServer(Phone phone, int workOrder) =>
            phone.Demo.WorkOrders.First(w => w.MasterID == workOrder).Description;

        [Fact]
        public void LoggingInOnTheCustomersRealmOpensTheModuleTabs() => Phone.Run(phone =>
        {
            LogInOnRealm(phone, "erik.berg@harbour.example");
            phone.WaitFor(() => phone.Screen.Pages.FirstOrDefault() is ModulesTabbedPage, "the module tabs");
            // The realm customer gets only these two tabs, in this order.
            Assert.Equal(new[] { "Work orders", "More" }, phone.Screen.Tabs);
            // The customer ID is stored once the realm login succeeds.
            Assert.Equal("5150", UserData.CustomerID);
        });

        [Fact]
        public void AUserOfAnotherCustomerIsRefusedOnTheRealm() => Phone.Run(phone =>
        {
            LogInOnRealm(phone, "anna.jensen@demo.example");
            // A demo customer's user is refused on this realm: the page stays and no session is
            // stored.
            phone.WaitFor("Unknown user: Wrong password");
            Assert.IsType<SSOLoginPage>(phone.Screen.Page);
            Assert.False(UserData.IsLoggedIn);
        });

        [Fact]
        public void ACustomerWithoutExternalLoginChosenAfterARealmOnesHasTheEmailLogin() => Phone.Run(phone =>
        {
            OpenRealmLogin(phone);
            phone.Screen.Tap("Change customer");
            phone.WaitFor(() => phone.Screen.Page is SelectCustomerPage, "the customer page");
            phone.Screen.Type("Customer", "demo");
            phone.Screen.Tap(">");
            phone.WaitFor(() => phone.Screen.Page is LoginPage, "the e-mail login page");
        });

        [Fact]
        public void ForgotPasswordSendsTheResetMail() => Phone.Run(phone =>
        {
            OpenRealmLogin(phone);
            // The button starts disabled, and typing an e-mail enables it.
            Assert.False(((VisualElement)phone.Screen.Find("Forgot password")).IsEnabled);
            phone.Screen.Type("E-mail", "erik.berg@harbour.example");
            phone.Screen.Tap("Forgot password");
            phone.WaitFor("You will receive an e-mail shortly with a link to reset your password.");
        });

        // The external login page's browser comes back to the sign-in service, whose page answers getAuth() with the SSO token.
        static void SignInOnTheWebPage(Phone phone, string token)
        {
            OpenRealmLogin(phone);
            phone.WaitFor("Staff of Harbour Housing log in here");
            phone.Screen.Tap("Harbour staff login");
            phone.WaitFor("https://login.harbour.example/sso");
            // The open command brings the page's browser back to the sign-in service. Its page
            // then calls getAuth().
            phone.Do("open https://sso.auth-host.example/done?code=1");
            phone.WaitFor("getAuth()");
            // The answer is a script result, so a token string arrives with its JSON quotes and an
            // empty answer carries no token.
            phone.Do("answer " + token);
        }

        [Fact]
        public void TheExternalWebLoginLogsInWithTheTokenItsPageGives() => Phone.Run(phone =>
        {
            SignInOnTheWebPage(phone, "\"erik.berg@harbour.example\"");
            phone.WaitFor(() => phone.Screen.Pages.FirstOrDefault() is ModulesTabbedPage, "the module tabs");
            // The JSON quotes are gone: Email holds the bare address.
            Assert.Equal("erik.berg@harbour.example", UserData.Email);
        });

        [Fact]
        public void AnExternalLoginPageWithoutATokenFails() => Phone.Run(phone =>
        {
            SignInOnTheWebPage(phone, "");
            phone.WaitFor("User could not be logged in");
            Assert.IsType<ExternalLoginPage>(phone.Screen.Page);
            Assert.False(UserData.IsLoggedIn);
        });

        [Fact]
        public void TheMoreTabShowsWhoIsLoggedInHelpAboutAndBacksUpTheOutbox() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Screen.Tap("More");
            phone.WaitFor("You are logged in as Anna Jensen on Demo Facilities (anna.jensen@demo.example)");
            phone.Screen.Tap("Help");
            // Last is the activity that Help has just started, and its DataString is the support
            // address it opens.
            Assert.Equal("https://www.calbedex.com/support", phone.Host.StartedActivities.Last().Intent.DataString);
            phone.Do("back");
            phone.Screen.Tap("About");
            // Single also requires that About raises exactly one dialog.
            Assert.StartsWith("App version: ", phone.Screen.Dialogs.Single().Message);
            phone.Screen.Answer("OK");
            // A long press on the logged-in line offers the outbox backup, and OK confirms it.
            phone.Do("longpress You are logged in as Anna Jensen on Demo Facilities (anna.jensen@demo.example)");
            phone.Screen.Answer("OK");
            phone.WaitFor("Outbox files successfully sent to Calbedex server!");
            // The backup must reach the server's Files as Outbox.db3 from user 1.
            Assert.Contains(phone.Demo.Files, f => f.Kind == "backup" && f.Name == "Outbox.db3" && f.UserMasterID == 1);
        });

        [Fact]
        public void LoggingOutShowsTheCustomerPageAlsoAfterARestart() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Screen.Tap("More");
            phone.Screen.Tap("Log out");
            phone.WaitFor(() => phone.Screen.Page is SelectCustomerPage, "the customer page");
            phone.Restart();
            // The check runs right after Start without waiting, so the logout must already be
            // stored in DataDir.
            Assert.IsType<SelectCustomerPage>(phone.Screen.Page);
            Assert.False(UserData.IsLoggedIn);
        });

        [Fact]
        public void AnAppLinkOpensTheTicketsReport() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.WaitFor("All new tickets");
            // The link's numbers match the push's task_id 201 and project_id 751.
            phone.Do("open calbedex:opentask/201/751");
            phone.WaitFor("Too warm in the meeting room in the afternoons.");
            Assert.IsType<PMReportPage>(phone.Screen.Page);
        });

        [Fact]
        public void APressedPushNotificationOpensItsReport() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.WaitFor("All new tickets");
            // A push reaches only a registered user, so the test waits for the hub's registration
            // tag before sending.
            phone.WaitFor(() => NotificationHub.Registrations.Values.Any(r => r.Tags.Contains("user:anna.jensen@demo.example")), "the push registration");
            phone.Do("push action=open_task task_id=201 project_id=751 title=T-751");
            // The notification command presses the shown notification by its title.
            phone.Do("notification T-751");
            phone.WaitFor("Too warm in the meeting room in the afternoons.");
            Assert.IsType<PMReportPage>(phone.Screen.Page);
        });

        [Fact]
        public void AnAppLinkToAnUnknownWorkOrderCannotBeOpened() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.WaitFor("All new tickets");
            // Project 799 does not exist in the seed, so the report cannot load.
            phone.Do("open calbedex:opentask/201/799");
            phone.WaitFor("The report could not be opened!");
        });

        [Fact]
        public void AnAppLinkBeforeLoginOpensItsReportOnceLoggedIn() => Phone.Run(phone =>
        {
            // The link arrives before login; the report must still open after LogIn, without a
            // second link.
            phone.Do("open calbedex:opentask/201/751");
            phone.WaitFor("You must log in before you can continue.");
            phone.Screen.Answer("OK");
            phone.LogIn();
            phone.WaitFor("Too warm in the meeting room in the afternoons.");
        });

        [Fact]
        public void AVersionThatLostItsSupportWhileAsleepLogsOutOnWaking() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.Do("sleep");
            // Support is withdrawn while the app sleeps, so the app only finds out when it wakes.
            phone.Server.Store.AppVersions.ForEach(v => v.Support = FM.Service.SupportLevelEnum.Unsupported);
            phone.Do("wake");
            phone.WaitFor("This version of the app is no longer supported. Please update the app.");
            phone.WaitFor(() => phone.Screen.Page is SelectCustomerPage, "the customer page");
            Assert.False(UserData.IsLoggedIn);
        });

        [Fact]
        public void AChangeSavedOfflineIsSentWhenTheConnectionReturns() => Phone.Run(phone =>
        {
            phone.LogIn();
            phone.WaitFor("My new work orders");
            phone.Screen.Tap("My new work orders");
            phone.WaitFor("Replace filters in AHU-01");
            phone.Screen.Tap("Replace filters in AHU-01");
            phone.WaitFor("History");
            // The finally restores the connection even if a step fails, because the last wait
            // needs it.
            phone.Do("offline");
            try
            {
                phone.Screen.Tap("Edit");
                // Type finds the field by its current text, the old description.
                phone.Screen.Type("Replace bag filters F7 and check the belt.", "Filters are on back order.");
                phone.Screen.Tap("Save");
                // OK answers the notice that the save raises while offline.
                phone.Screen.Answer("OK");
                phone.WaitFor(() => phone.Screen.Page is PMReportPage, "the report");
                // While offline the server still holds the old description, so the change waits on
                // the phone.
                Assert.Equal("Replace bag filters F7 and check the belt.", DescriptionOnServer(phone, 701));
            }
            finally
            {
                phone.Do("online");
            }
            // Once the app is back online, the stored change is sent without any further user
            // action.
            phone.WaitFor(() => DescriptionOnServer(phone, 701) == "Filters are on back order.", "the change on the server");
        });
    }
}
