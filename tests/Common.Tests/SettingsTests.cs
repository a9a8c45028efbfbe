/*
 * Checks SettingsBase through a small LastUsed subclass whose Prefix keeps one user's values apart
 * from another's. It also checks that UserData.LogOut drops the login but keeps the customer. Each
 * test gets a new store folder under the temp path, so nothing saved by an earlier test is loaded.
 */
using Common.Models;
using Xamarin.Forms;
using Xunit;

namespace Common.Tests
{
    public class SettingsTests
    {
        class LastUsed : SettingsBase
        {
            public int _buildingMasterID;
            public int BuildingMasterID
            {
                get => _buildingMasterID;
                // Setting the building clears the floor, so the order in which the two values are
                // restored matters.
                set { _buildingMasterID = value; FloorMasterID = 0; }
            }
            public int FloorMasterID { get; set; }

            public LastUsed(string prefix) : base(typeof(LastUsed))
            {
                Prefix = prefix;
            }
        }

        public SettingsTests()
        {
            Xamarin.Forms.Internals.DefaultPlatformServices.StorePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Common.Tests", System.Guid.NewGuid().ToString("N"));
            new Application();
        }

        [Fact]
        public void Settings_are_kept_per_user_as_their_stored_members_not_their_computed_ones()
        {
            var saved = new LastUsed("user1") { BuildingMasterID = 12, FloorMasterID = 3 };
            saved.Save();
            // Saved under another prefix; user1's values must still load as 12 and 3 after it.
            new LastUsed("user2") { FloorMasterID = 99 }.Save();

            var loaded = new LastUsed("user1");
            loaded.Load();

            Assert.Equal(12, loaded.BuildingMasterID);
            // 3 rather than 0 shows that loading did not set BuildingMasterID through its
            // floor-clearing setter after FloorMasterID was restored.
            Assert.Equal(3, loaded.FloorMasterID);
        }

        [Fact]
        public void Logging_out_forgets_the_user_but_keeps_the_customer()
        {
            UserData.CustomerID = "4711";
            UserData.CustomerName = "Facilities Ltd";
            UserData.Auth = "id:anna@example.com";
            UserData.Email = "anna@example.com";
            UserData.SaveSettings();
            Assert.True(UserData.IsLoggedIn);

            UserData.LogOut();
            // Cleared in memory only, so the 4711 read back by LoadSettings must come from what
            // LogOut left saved.
            UserData.CustomerID = null;
            UserData.LoadSettings();

            Assert.False(UserData.IsLoggedIn);
            Assert.Null(UserData.Email);
            Assert.Equal("4711", UserData.CustomerID);
            Assert.Equal("Facilities Ltd", UserData.CustomerName);
        }
    }
}
