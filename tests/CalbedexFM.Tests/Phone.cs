using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Android.Content;
using Android.Host;
using AndroidDevice;
using Common.Droid.Controls;
using FMApp.Common.Views;
using FMServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// A phone sets environment variables of the process (FM_SERVER, the folders the Android host maps), so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalbedexFM.Tests
{
    /// <summary>
    /// The program as a user has it: the FM server replacement on a free loopback port with fresh seed data (FM_SERVER points at it),
    /// the app launched from MainActivity on the Android host with a fresh data folder, and the screen to act on (Screen: Tap, Type,
    /// Pick, Answer, Back; Page, Pages, Title, Tabs, Texts, Dialogs). Server.Store is what the server holds.
    /// A test runs as <c>Phone.Run(phone => ...)</c>: its body runs with fresh copies of the app's assemblies, as in a process of its
    /// own (the app's statics, such as its open databases, start empty); the body may use values captured from the test, not objects.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public Server Server { get; }
        /// <summary>
        /// Each phone gets its own new temporary folder, so no test sees what another one stored.
        /// </summary>
        public string DataDir { get; } = Directory.CreateTempSubdirectory("calbedexfm-tests-").FullName;
        public AndroidHost Host { get; private set; }
        public Screen Screen { get; private set; }

        /// <summary>What the server holds of the demo customer (4711).</summary>
        public Customer Demo => Server.Store.FindCustomer("4711");

        Phone()
        {
            // The store is loaded from the seed file again for each phone, so changes one test
            // makes on the server never reach the next.
            Server = new Server(Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            // Port 0 lets the system choose a free port; BaseUrl carries the port it chose.
            Server.Start(0);
            // This is set before the launch so that the app finds the server when it starts.
            Environment.SetEnvironmentVariable("FM_SERVER", Server.BaseUrl);
            Start();
        }

        public static void Run(Action<Phone> test)
        {
            var process = new Process();
            try
            {
                // The test assembly is loaded again into the collectible context, so the app's
                // assemblies it references load afresh with empty statics.
                Assembly tests = process.LoadFromAssemblyPath(typeof(Phone).Assembly.Location);
                // The same file is loaded, so the lambda's metadata token names the same method in
                // the fresh copy.
                var body = (MethodInfo)tests.ManifestModule.ResolveMethod(test.Method.MetadataToken);
                // The closure's class is created without running a constructor; its fields are
                // filled from the test's closure below.
                object target = test.Target == null ? null : RuntimeHelpers.GetUninitializedObject(body.DeclaringType);
                // Fields are matched by name. Framework types such as strings and numbers resolve
                // to the shared copies, so their values can be set across the two contexts.
                foreach (FieldInfo field in test.Target?.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? new FieldInfo[0])
                    body.DeclaringType.GetField(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, field.GetValue(test.Target));
                // The constructor is private, hence the nonPublic flag. The instance is the fresh
                // copy's Phone type, so it is only cast to IDisposable. It is disposed at the end
                // of the try block, before Unload.
                using var phone = (IDisposable)Activator.CreateInstance(tests.GetType(typeof(Phone).FullName), true);
                // Invoke wraps whatever the body throws in a TargetInvocationException.
                body.Invoke(target, new object[] { phone });
            }
            catch (TargetInvocationException e)
            {
                // This rethrows the body's own exception with its stack trace, so the failing
                // assertion is reported as it is.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                // Unload only begins the unloading; the context is collected once nothing refers
                // to its types.
                process.Unload();
            }
        }

        /// <summary>Launches the app from MainActivity; what it stored before stays in the data folder.</summary>
        public void Start(Intent intent = null)
        {
            // Every launch uses the same data folder, so data stored before a restart is found
            // again after it.
            Host = AndroidHost.Launch(typeof(MainActivity).Assembly, intent, DataDir);
            Screen = new Screen(Host);
        }

        /// <summary>The user closes the app and starts it again.</summary>
        public void Restart()
        {
            // The old host and screen are disposed before the new launch; the data folder and the
            // server stay.
            Close();
            Start();
        }

        /// <summary>Chooses the customer and logs in (jobs 2 and 3), then waits for the module tabs.</summary>
        public void LogIn(string customer = "demo", string email = "anna.jensen@demo.example")
        {
            Screen.Type("Customer", customer);
            Screen.Tap(">");
            WaitFor(() => Screen.Page is Common.Views.LoginPage, "the login page");
            Screen.Type("E-mail", email);
            Screen.Type("Password", "any password");
            Screen.Tap("Log in");
            WaitFor(() => Screen.Pages.FirstOrDefault() is FMApp.Common.Views.ModulesTabbedPage, "the module tabs");
            // A new work order takes its section from the organisation, which the app fetches after the login.
            var user = FM.Common.Caching.UserCache.Instance;
            // For a user without preventive-maintenance access the wait ends at once.
            WaitFor(() => !user.Settings.HasPreventiveMaintenanceAccess || user.OrganisationCache.Sections != null, "the organisation");
        }

        /// <summary>Logs in and opens the building's page from the locations tab's list.</summary>
        public void OpenBuilding(string name = "Main Building")
        {
            LogIn();
            Screen.Tap("Locations");
            Screen.Tap("View as list");
            WaitFor(name);
            Screen.Tap(name);
            WaitFor("Ground floor");
        }

        /// <summary>Opens the building's floor plan, once it counts its registrations.</summary>
        public void OpenFloorPlan(string building = "Main Building", string floor = "Ground floor")
        {
            OpenBuilding(building);
            Screen.Tap(floor);
            // The " results" count shows that the plan has counted its registrations.
            WaitFor(() => Screen.Page is DrawingPage && Screen.Title == floor && Screen.Texts.Any(t => t.EndsWith(" results")), "the floor plan");
        }

        // A command of the phone's user, as the start command takes it (README, Start).
        public void Do(string command) => Commands.Run(Host, Screen, command);

        // What the maps and 3D views shown show, as the phone prints it below the screen.
        public IEnumerable<string> Views => Commands.Views(Host, Screen).Select(line => line.Trim());

        // A 64x48 GIF in the data folder: a red pixel at the top-left corner, the rest transparent.
        public string Gif(string name)
        {
            // The file lies in the data folder, so Dispose removes it with the folder.
            string path = Path.Combine(DataDir, name);
            File.WriteAllBytes(path, new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', 64, 0, 48, 0, 0x80, 0, 0, 255, 0, 0, 0, 0, 255, 0x2c, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 1, 0, 0x3b });
            return path;
        }

        /// <summary>Waits until the screen shows the text (page title, a text, tab, toolbar item or dialog); fails with what it shows.</summary>
        public void WaitFor(string text) => WaitFor(() => Screen.Shows(text), $"\"{text}\"");

        /// <summary>
        /// On a timeout the message lists what the screen shows and the host's errors.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what) =>
            Assert.True(Screen.WaitFor(condition), $"The screen does not show {what}:\n{Screen.Describe()}\n{string.Join("\n", Host.Errors)}");

        void Close()
        {
            // The screen is built on the host, so it is disposed first.
            Screen.Dispose();
            Host.Dispose();
        }

        public void Dispose()
        {
            Close();
            Server.Stop();
            // This clears the variable so the server address does not outlive this phone.
            Environment.SetEnvironmentVariable("FM_SERVER", null);
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
                // The app's background work still writes there; the folder stays among the temporary files.
            }
        }

        /// <summary>The assemblies of the test folder loaded afresh, but for the test framework's.</summary>
        sealed class Process : AssemblyLoadContext
        {
            /// <summary>
            /// The context must be collectible, or Unload throws.
            /// </summary>
            public Process() : base("phone", isCollectible: true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                // Returning null defers to the default context. The test framework's assemblies
                // and any name without a file here are shared, so Assert and its exceptions are
                // the same types on both sides.
                return name.Name.StartsWith("xunit") || name.Name.StartsWith("Microsoft.") || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
            }
        }
    }
}
