/*
 * Drive the app from its first start to a logged-in session, each test on its own phone from
 * Phone.Run. The customer page comes first, a customer alias leads to its login page, and a login
 * opens the module tabs. A failure leaves the app on the page where it happened, and a refused
 * login leaves the user logged out.
 */
using System.Linq;
using Common.Models;
using Common.Views;
using FM.Common.Views;
using FMApp.Common.Views;
using Xunit;

namespace CalbedexFM.Tests
{
    /// <summary>Jobs 1-3: start, choose the customer, log in.</summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheCustomerPage() => Phone.Run(phone =>
        {
            Assert.IsType<SelectCustomerPage>(phone.Screen.Page);
            Assert.Empty(phone.Host.Errors);
        });

        [Fact]
        public void AStartWithAUserLoggedInGoesStraightToTheModuleTabs() => Phone.Run(phone =>
        {
            // After the restart the tabs come back without the customer or login pages, and
            // UserData still holds the logged-in user's e-mail.
            phone.LogIn();
            phone.Restart();
            Assert.IsType<ModulesTabbedPage>(phone.Screen.Pages.First());
            Assert.Equal("anna.jensen@demo.example", UserData.Email);
        });

        [Fact]
        public void ChoosingACustomerByAliasOpensItsLogin() => Phone.Run(phone =>
        {
            // The alias "demo" resolves to customer number 4711, which UserData holds once the
            // login page shows.
            phone.Screen.Type("Customer", "demo");
            phone.Screen.Tap(">");
            phone.WaitFor(() => phone.Screen.Page is LoginPage, "the login page");
            Assert.Equal("4711", UserData.CustomerID);
        });

        [Fact]
        public void AnUnknownCustomerIsNotRecognized() => Phone.Run(phone =>
        {
            // No customer has the number 9999, so the message shows and the customer page stays.
            phone.Screen.Type("Customer", "9999");
            phone.Screen.Tap(">");
            phone.WaitFor("Customer number not recognized.");
            Assert.IsType<SelectCustomerPage>(phone.Screen.Page);
        });

        [Fact]
        public void LoggingInOpensTheModuleTabs() => Phone.Run(phone =>
        {
            phone.LogIn();
            // The tabs come in this order, and the first, Work orders, is the one shown.
            Assert.Equal(new[] { "Work orders", "Assets", "Locations", "More" }, phone.Screen.Tabs);
            Assert.Equal("Work orders", phone.Screen.Title);
        });

        [Fact]
        public void AnUnknownUserIsRefused() => Phone.Run(phone =>
        {
            phone.Screen.Type("Customer", "demo");
            phone.Screen.Tap(">");
            phone.WaitFor(() => phone.Screen.Page is LoginPage, "the login page");
            // The customer is chosen as above, but no user has this e-mail, so any password gets
            // this message.
            phone.Screen.Type("E-mail", "nobody@demo.example");
            phone.Screen.Type("Password", "any password");
            phone.Screen.Tap("Log in");
            phone.WaitFor("Unknown user: Wrong password");
            Assert.IsType<LoginPage>(phone.Screen.Page);
            Assert.False(UserData.IsLoggedIn);
        });
    }
}
