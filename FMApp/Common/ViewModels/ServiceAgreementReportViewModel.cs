/*
 * Shows the report of one service agreement taken from the shared organisation cache. The
 * constructor subscribes to the cache's change and failure events, and DisposeViewModel must
 * remove those handlers. Otherwise the cache singleton keeps this view model alive and keeps
 * calling it. Loading asks the cache to update. When the cache changes, the agreement is looked up
 * by MasterID and its report is dispatched if found. No actions or edit button are offered.
 */
using System;
using Common.Caching;
using Common.ViewModels;
using Common.Utilities;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Caching;
using FM.Service;

namespace FMApp.Common.ViewModels
{
    public class ServiceAgreementReportViewModel : FMAppReportViewModel
    {
        private OrganisationCache Cache { get { return UserCache.Instance.OrganisationCache; } }

        public override string[] Actions { get { return new string[]{  }; } }
        public override bool ShowEdit { get { return false; } }
        private RPC_ServiceAgreement serviceAgreement;

        public ServiceAgreementReportViewModel(int masterId, string title)
        {
            MasterID = masterId;
            PageTitle = title;

            // The view model reacts only to cache events, so any cache change, even an unrelated
            // one, leads to a fresh lookup of this agreement.
            Cache.CacheChanged += Cache_CacheChanged;
            Cache.Failed += Cache_Failed;

        }

        public override void DisposeViewModel()
        {
            Cache.CacheChanged -= Cache_CacheChanged;
            Cache.Failed -= Cache_Failed;
        }

        protected override void LoadReport(bool loadFromCache = false)
        {

            Refresh(loadFromCache);
        }

        private void Refresh(bool loadFromCache = false)
        {
            Cache.Update(loadFromCache, true);
            // Marks refresh as running until the CacheChanged handler clears it.
            IsPullingToRefresh = true;
            UpdateBusy();
        }

        private void Cache_Failed(object sender, EventArgs e)
        {
            UpdateBusy();
        }

        private void Cache_CacheChanged(object sender, object e)
        {
            serviceAgreement = Cache.GetServiceAgreement(MasterID);

            IsPullingToRefresh = false;
            IsBusy = false;
            UpdateBusy();

            // The report is dispatched only when the agreement exists in the cache; if it is
            // absent, UpdateBusy has already set NoData.
            if (serviceAgreement != null) DispatchReportReady(serviceAgreement.Report);
        }

        protected override void UpdateBusy()
        {
            // No data is shown when the agreement is missing or has no report.
            NoData = serviceAgreement?.Report == null;
            UpdateNoData(Cache, false, L.T("No report"), "", true);
        }

        public override void GetPDFReportURL(bool isInternal, Action<string> completed, Action<string> failed)
        {
        }

    }
}
