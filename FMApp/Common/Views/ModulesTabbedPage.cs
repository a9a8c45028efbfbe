/*
 * Builds the main tab bar from the modules that the cached user settings allow, and keeps tab
 * badges current through MessagingCenter. It also opens a work-order report passed in as an app
 * link. CurrentModules holds the modules in tab order, so a module's index there is its tab index
 * for badges and selection. The link is handled once, shortly after the first appearance. A
 * progress popup shows while the work-order list of folder 519 refreshes, and when the refresh
 * ends the matching work order opens modally. Dispose removes the badge subscription.
 */
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using FM.Common;
using FM.Common.Caching;
using FM.Common.ViewModels;
using FM.Common.Views;
using FM.Service;
using FMApp.Assets.Views;
using FMApp.Common.ViewModels;
using FMApp.PreventiveMaintenance.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.Caching;
using Common.ViewModels;
using Common.Views;
using Rg.Plugins.Popup.Pages;
using FMApp.PreventiveMaintenance.ViewModels;

namespace FMApp.Common.Views
{
    public class ModulesTabbedPage : ExtendedTabbedPage
    {
        public enum Module
        {
            WorkOrders,
            Drawings,
            Assets,
            More
        }


        Module CurrentModule
        {
            // Valid because SetModuleTabs fills CurrentModules and Children in the same order, and
            // GetModuleTab returns a page for each defined module.
            get { return CurrentModules[CurrentTab]; }
        }

        readonly List<Module> CurrentModules = new List<Module>();

        /// <summary>
        /// Set by the constructor, consumed by the first OnAppearing and then cleared.
        /// </summary>
        AppLink CurrentAppLink = null;

        /// <summary>
        /// These getters build a new navigation page on every read, so each call to SetModuleTabs
        /// creates fresh tab pages.
        /// </summary>
        Page PreventitiveMaintenancePage
        {
            get { return new ExtendedNavigationPage(new PMMainPage()) { Title = L.T("Work orders"), Icon = "TabPreventitiveMaintenanceSelected.png" }; }
        }

        Page LocationsPage
        {
            get { return new ExtendedNavigationPage(new LocationPage()) { Title = L.T("Locations"), Icon = "LocationPin.png" }; }
        }

        Page AssetsPage
        {
            get { return new ExtendedNavigationPage(new AssetMainPage()) { Title = L.T("Assets"), Icon = "TabAssetsSelected.png" }; }
        }

        Page MorePage
        {
            get { return new ExtendedNavigationPage(new MorePage()) { Title = L.T("More"), Icon = "TabBurgerSelected.png" }; }
        }


        public ModulesTabbedPage(Module? currentModule, AppLink currentAppLink)
        {
            BarBackgroundColor = Color.White;
            BarTextColor = Color.Gray;
            SelectedItemColor = CalbedexUtil.CalbedexGreenColor;

            DefaultTabIndex = 0;

            CurrentAppLink = currentAppLink;

            // The tabs must exist before the current page is chosen. If the requested module has
            // no tab, the first tab is selected.
            Init(currentModule);
        }

        public void Dispose()
        {
            DetachEventhandlers();
        }

        private void AttachEventhandlers()
        {
            // Any sender can post a module and count, and only a module that has a tab is updated.
            MessagingCenter.Subscribe<object, Tuple<Module, int?>>(this, CHANGE_BADGE, (s, args) =>
            {
                SetBadge(args.Item1, args.Item2);
            });
        }

        private void DetachEventhandlers()
        {
            MessagingCenter.Unsubscribe<object, Tuple<Module, int?>>(this, CHANGE_BADGE);
        }

        const string CHANGE_BADGE = "ChangeTabBagde";

        /// <summary>
        /// Static, so other pages can set a badge without a reference to this page. With no
        /// subscribed page, nothing changes.
        /// </summary>
        public static void SetModuleBadge(Module module, int? badgeCount)
        {
            MessagingCenter.Send(new object(), CHANGE_BADGE, new Tuple<Module, int?>(module, badgeCount));
        }

        private void Init(Module? currentModule)
        {
            SetModuleTabs();
            SetCurrentPage(currentModule);

            SetModuleTabBadges();

            AttachEventhandlers();
        }

        private void SetBadge(Module module, int? badgeCount)
        {
            if (TryGetModuleTabIndex(module, out int tabIndex))
            {
                // A count of 3 becomes the text "3", and a null count passes null text.
                SetBadge(tabIndex, badgeCount.HasValue ? badgeCount.Value.ToString() : null);
            }
        }

        private void SetCurrentPage(Module? module)
        {
            if (!TryGetModuleTabIndex(module, out int tabIndex))
            {
                tabIndex = 0;
            }
            SetCurrentPage(tabIndex);
        }

        private void SetModuleTabs()
        {
            // The order of these checks sets the tab order: work orders, assets, drawings (shown
            // as the locations page), then More, which is always added. A user with only drawing
            // access gets Drawings and More.
            Children.Clear();
            CurrentModules.Clear();

            if (UserCache.Instance.Settings.HasPreventiveMaintenanceAccess)
            {
                CurrentModules.Add(Module.WorkOrders);
            }

            if (UserCache.Instance.Settings.HasBuildingPartsAccess)
            {
                CurrentModules.Add(Module.Assets);
            }

            if (UserCache.Instance.Settings.HasDrawingAccess)
            {
                CurrentModules.Add(Module.Drawings);
            }

            CurrentModules.Add(Module.More);

            foreach (var module in CurrentModules)
            {
                var modulePage = GetModuleTab(module);
                if (modulePage != null)
                {
                    Children.Add(modulePage);
                }
            }
        }

        private Page GetModuleTab(Module module)
        {
            switch (module)
            {
                case Module.WorkOrders:
                    return PreventitiveMaintenancePage;
                case Module.Drawings:
                    return LocationsPage;
                case Module.Assets:
                    return AssetsPage;
                case Module.More:
                    return MorePage;
                default:
                    throw new ArgumentOutOfRangeException(nameof(module), module, null);
            }
        }

        private void SetModuleTabBadges()
        {
            // Passes null when the folder cache is missing.
            SetBadge(Module.WorkOrders, UserCache.Instance.WorkOrderFolderCache?.GetInboxCount());
        }

        private bool TryGetModuleTabIndex(Module? module, out int tabIndex)
        {
            // Returns -1 and false for null or a module without a tab. Otherwise it returns the
            // module's position, so Assets is 1 when work orders and assets are both allowed.
            if (!module.HasValue || !CurrentModules.Contains(module.Value)) { tabIndex = -1; return false; }

            tabIndex = CurrentModules.IndexOf(module.Value);

            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing CurrentAppLink makes later appearances pass null, which HandleApplinkAsync
            // ignores.
            AttachEventhandlers();
            HandleApplinkDelayed(CurrentAppLink);
            CurrentAppLink = null;
        }

        public async void HandleApplinkDelayed(AppLink appLink)
        {
            // Waits 500 ms on Android and 250 ms elsewhere, then handles the link on the main
            // thread.
            await Task.Delay(Device.RuntimePlatform == Device.Android ? 500 : 250);

            Device.BeginInvokeOnMainThread(async () =>
            {
                await HandleApplinkAsync(appLink);
            });
        }

        /// <summary>
        /// Kept in a field because WorkOrderListCache_StatusChanged reads its ItemID and ProjectID
        /// after the refresh.
        /// </summary>
        AppLink appLink;

        /// <summary>
        /// One popup view model serves every link. ClosePopupPage removes the Closed handler that
        /// each link adds.
        /// </summary>
        OpenReportFromLinkActivityPopupViewModel openReportFromLinkActivityPopupViewModel = new OpenReportFromLinkActivityPopupViewModel();

        private async Task HandleApplinkAsync(AppLink appLinkIn)
        {
            if (appLinkIn == null) { return; }
            appLink = appLinkIn;

            if (appLink.Type == AppLinkTypeEnum.OpenReport || appLink.Type == AppLinkTypeEnum.OpenTask)
            {
                openReportFromLinkActivityPopupViewModel.Closed += ClosePopupPage;
                openReportFromLinkActivityPopupViewModel.ShowCancelButton = false;
                await Navigation.PushPopupAsyncFixed(new ActivityPopupPage(openReportFromLinkActivityPopupViewModel));
                openReportFromLinkActivityPopupViewModel.Start();

                // Links resolve only against folder 519. If the folder list lacks it, the popup
                // stops and nothing opens.
                UserCache.Instance.WorkOrderListCache.Folder = UserCache.Instance.WorkOrderFolderCache.Folders.FirstOrDefault(f => f.FolderID == 519);

                if (UserCache.Instance.WorkOrderListCache.Folder == null)
                {
                    openReportFromLinkActivityPopupViewModel.Stop();

                    return;
                }

                // Removing before adding keeps a single StatusChanged handler even when links
                // arrive repeatedly. The handler finishes the work once the update started here
                // completes.
                UserCache.Instance.WorkOrderListCache.StatusChanged -= WorkOrderListCache_StatusChanged;
                UserCache.Instance.WorkOrderListCache.StatusChanged += WorkOrderListCache_StatusChanged;
                UserCache.Instance.WorkOrderListCache.Update(false, true);
            }
            else
            {
                // Any other link type throws.
                throw new NotImplementedException("HandleApplink() needs to implement " + Enum.GetName(typeof(AppLinkTypeEnum), appLink.Type) + ".");
            }
        }

        private async void ClosePopupPage(object sender, ActivityPopupViewModelBase.ClosedEvent e)
        {
            (sender as OpenReportFromLinkActivityPopupViewModel).Closed -= ClosePopupPage;

            // Pops without animation, and only when a popup is on the stack.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopPopupAsyncFixed(false);
            }
        }

        private async void WorkOrderListCache_StatusChanged(object sender, EventArgs e)
        {
            // StatusChanged also fires while the update runs. Work starts only once Updating is
            // false, and the handler then unsubscribes, so it runs once per link.
            if (UserCache.Instance.WorkOrderListCache.Updating)
            {
                return;
            }

            UserCache.Instance.WorkOrderListCache.StatusChanged -= WorkOrderListCache_StatusChanged;

            // Filters folder 519 by the link's ItemID. A null result, or no entry whose MasterID
            // equals the link's ProjectID, shows the same error and stops the popup.
            var entriesOfFolder519 = UserCache.Instance.WorkOrderListCache.GetEntriesForFolder(519, CalbedexFmObjectTypeEnum.WorkOrder, appLink.ItemID.Value);
            var errorMessage = L.T("The report could not be opened!");

            if (entriesOfFolder519 == null)
            {
                openReportFromLinkActivityPopupViewModel.Stop();
                DisplayAlert(L.T("Error"), errorMessage, Language.Translate("OK"));

                return;
            }

            var workOrderCompactItem = entriesOfFolder519.FirstOrDefault(x => x.MasterID == appLink.ProjectID);

            if (workOrderCompactItem == null)
            {
                openReportFromLinkActivityPopupViewModel.Stop();
                DisplayAlert(L.T("Error"), errorMessage, Language.Translate("OK"));

                return;
            }

            // The report opens modally inside its own navigation page. Its close button pops that
            // modal, and the popped handler removes both subscriptions.
            var vm = new PMReportViewModel(workOrderCompactItem);
            vm.IsModal = true;
            var reportPage = new PMReportPage(vm);

            reportPage.CloseClicked += ReportPage_CloseClicked;
            reportPage.Popped += ReportPage_OnPopped;
            var page = reportPage;

            // Marks the progress popup as completed before the report is pushed.
            openReportFromLinkActivityPopupViewModel.Completed();
            
            if (page != null)
            {
                var navPage = new ExtendedNavigationPage(page);
                await Navigation.PushModalAsyncFixed(navPage);
            }

        }

        private void ReportPage_OnPopped(object sender, EventArgs e)
        {
            // Unhooks both handlers once the report page has been popped.
            var reportPage = (PMReportPage)sender;

            reportPage.CloseClicked -= ReportPage_CloseClicked;
            reportPage.Popped -= ReportPage_OnPopped;
        }

        private void ReportPage_CloseClicked(object sender, EventArgs e)
        {
            var reportPage = (PMReportPage)sender;
            // Pops through the report page's own Navigation, with animation.
            reportPage.Navigation.PopModalAsyncFixed(true);
        }
    }
}
