using FM.Common.Models;
using FM.Service;

namespace FM.Common.ViewModels
{
    public partial class SelectCustomerViewModel
    {
        // The app talks to the customer's instance from now on; the instance's login settings tell whether its users
        // may also log in through an external (SSO) login.
        private void LoadConfig(Config config)
        {
            // Applied first so the settings call below goes to the customer's instance.
            ConfigService.Instance.ApplyConfig(config);

            WS.S.BeginGetCalbedexFmInstanceSettings(OnLoadFailed, settings =>
            {
                var fmSettings = DaluxFmSettings.Instance;
                fmSettings.RealmID = settings.RealmID;
                fmSettings.DaluxIDUrl = settings.CalbedexIDUrl;
                fmSettings.ExternalLoginUrl = settings.ExternalLoginUrl;
                fmSettings.ExternalLoginButtonText = settings.ExternalLoginButtonText;
                fmSettings.ExternalLoginText = settings.ExternalLoginGreeting;
                fmSettings.ExternalLoginHelperLink = settings.ExternalLoginHelperLink;

                // Success is the only path here that clears IsBusy; failures clear it in
                // OnLoadFailed.
                IsBusy = false;
                DispatchCustomerLoaded();
            });
        }
    }
}
