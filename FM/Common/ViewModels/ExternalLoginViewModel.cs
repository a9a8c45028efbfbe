/*
 * Exchanges a single-sign-on token for an auth through the user service, stores the result and
 * reports the outcome to the view through events.
 */
using System;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using CalbedexID.ClientLib.Portable;
using CalbedexID.ClientLib.UserService;
using FM.Common.Models;
using FM.Common.ViewModels;
using Xamarin.Forms;

namespace FM.Common.ViewModels
{
    public class ExternalLoginViewModel:ViewModelBase
    {
        public event EventHandler<string> LoginFailed;
        public event EventHandler AuthReceived;

        bool _IsProcessing;

        public bool IsProcessing
        {
            get
            {
                return _IsProcessing;
            }
            set
            {
                if (value == _IsProcessing)
                    return;

                _IsProcessing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// On success the auth is stored and saved before AuthReceived is raised, so handlers can
        /// read the persisted login. Any failure, whatever its cause, is reported through
        /// LoginFailed with the same fixed message.
        /// </summary>
        public void TokenReceived(string token)
        {
            ServiceConnection.GetService().BeginGetAuthFromSSOToken(token,
                DaluxFmSettings.Instance.RealmID, (e, x) => { DispatchLoginFailed("User could not be logged in"); },
                response =>
                {
                    UserData.Auth = response.Auth;
                    UserData.SaveSettings();
                    AuthReceived?.Invoke(this, null);
                });
        }

        void DispatchLoginFailed(string msg)
        {
            LoginFailed?.Invoke(this, msg);
        }
    }
}
