/*
 * Specializes the shared report view model for the app. Tapping an asset line or a service
 * agreement line opens a dedicated report page, and other line types go to the base handling.
 * Drawings open in a DrawingPage. The loading, busy, PDF and edit hooks are left inert.
 */
using FM.Common.Models;
using FM.Common.ViewModels;
using FM.Service;
using FMApp.Assets.Views;
using FMApp.Common.Views;
using System;
using Xamarin.Forms;

namespace FMApp.Common.ViewModels
{
    public class FMAppReportViewModel : FMReportViewModelBase
    {
        public FMAppReportViewModel() : base()
        {

        }

        /// <summary>
        /// Both handled cases read MasterIDs[0], so such lines must carry at least one ID. They
        /// return before the base call, so the tap is not handled twice.
        /// </summary>
        public override void LineTapped(FMReportLine line)
        {
            Page p = null;
            switch (line.LineType)
            {
                case ReportLineTypeEnum.Asset:
                    p = new AssetReportPage(line.MasterIDs[0], line.Value);
                    // RefreshOnAsset runs each time the asset page disappears, such as when the
                    // user navigates back from it.
                    p.Disappearing += RefreshOnAsset;
                    NavigateToPage(p);
                    return;

                case ReportLineTypeEnum.ServiceAgreement:
                    p = new ServiceAgreementReportPage(line.MasterIDs[0], line.Value);
                    NavigateToPage(p);
                    return;
                default:
                    break;
            }

            base.LineTapped(line);
        }

        public override Page GetDrawingPage(FMApp.DependencyServices.BimSelection selection, Mode mode)
        {
            return new DrawingPage(selection, mode);
        }

        public override bool ShowEdit { get; } = false;
        /// <summary>
        /// Has no initializer, so Actions is always null here.
        /// </summary>
        public override string[] Actions { get; }
        protected override void LoadReport(bool loadFromCache = false) { }
        protected override void UpdateBusy() { }
        /// <summary>
        /// The body is empty, so neither the completed nor the failed callback is ever invoked.
        /// </summary>
        public override void GetPDFReportURL(bool isInternal, Action<string> completed, Action<string> failed) { }
    }
}
