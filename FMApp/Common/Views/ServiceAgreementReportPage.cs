/*
 * Report page that passes the master id and title to a new ServiceAgreementReportViewModel for its
 * base page.
 */
using FM.Service;
using FMApp.Common.ViewModels;
using Xamarin.Forms;

namespace FMApp.Common.Views
{
    public class ServiceAgreementReportPage : FMAppReportPage
    {
        public ServiceAgreementReportPage(int masterId, string title) : base(new ServiceAgreementReportViewModel(masterId, title))
        {
            
        }
    }
}
