/*
 * Asks the app-version service how well the running build is supported, and maps the answer onto
 * the base class's LatestResult, prompting the user when an update is available or required.
 * PerformCheck starts the asynchronous request. HandleResult receives the support level.
 * HandleError retries once after a short delay if no result has been recorded yet.
 */
using Common.Models;
using Common.Utilities;
using FM.Service;
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FM.Service
{
    public class VersionCheck : VersionCheckBase
    {
        public AppIdentifierEnum AppIdentifier;

        public VersionCheck(AppIdentifierEnum appIdentifier)
        {
            AppIdentifier = appIdentifier;
        }

        protected override void PerformCheck()
        {
            AppVersionService avs = new AppVersionService();
            avs.BeginGetSupportLevelForAppVersion(AppIdentifier, VersionPrefix, VersionNumber, HandleError, HandleResult);
        }

        private void HandleResult(SupportLevelEnum obj)
        {
            switch (obj)
            {
                case SupportLevelEnum.Current:
                    LatestResult = VersionCheckResult.IsCurrentVersion;
                    break;

                case SupportLevelEnum.Supported:
                    LatestResult = VersionCheckResult.VersionSupportedButUpdateIsAvailable;
                    // Only the optional-update prompt depends on ShowAvailableUpdates; an
                    // unsupported version always prompts.
                    if (ShowAvailableUpdates)
                    {
                        ShowUpdateAvailable();
                    }
                    break;

                case SupportLevelEnum.Unsupported:
                    LatestResult = VersionCheckResult.VersionUnsupported;
                    ShowUpdateRequired(null);
                    break;
            }
        }

        private async void HandleError(Exception exception, XElement xElement)
        {
            // A result already recorded means a response arrived, so no retry is sent.
            if (LatestResult == VersionCheckResult.NotRun)
            {
                await Task.Delay(100);
                AppVersionService avs = new AppVersionService();
                // The retry passes an empty error handler, so a second failure is not retried and
                // leaves LatestResult at NotRun.
                avs.BeginGetSupportLevelForAppVersion(AppIdentifier, VersionPrefix, VersionNumber, (e, ex) => { }, HandleResult);
            }
        }
    }
}
