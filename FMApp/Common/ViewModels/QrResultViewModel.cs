/*
 * Shows the result of a scanned QR code and the actions available for it. The constructor displays
 * the scanned object and its formatted description at once. Initialize must be called afterwards;
 * it publishes actions derived from the user's settings and, when online, asks the server for the
 * full result. That response either replaces the object, description and action list, jumps
 * straight to AddAssetToList for building parts, or raises OnError when no object came back.
 */
using System.Collections.Generic;
using System;
using System.Xml.Linq;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.Common.Models;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.Common.ViewModels
{
    public class QrResultViewModel : ViewModelBase
    {
        private FormattedString _FormattedDescription;
        private HelpdeskObjectInfo _HelpdeskObject;


        public FormattedString FormattedDescription
        {
            get { return _FormattedDescription; }
            set
            {
                if (Equals(value, _FormattedDescription))
                {
                    return;
                }

                _FormattedDescription = value;
                OnPropertyChanged(nameof(FormattedDescription));
            }
        }

        public HelpdeskObjectInfo HelpdeskObject
        {
            get { return _HelpdeskObject; }
            set
            {
                if (Equals(value, _HelpdeskObject))
                {
                    return;
                }

                _HelpdeskObject = value;
                OnPropertyChanged(nameof(HelpdeskObject));
            }
        }

        /// <summary>
        /// Set as soon as any server result arrives, including one with no object. It stays false
        /// when offline or after a service error.
        /// </summary>
        public bool ResponseReceived;

        public event EventHandler<string> OnError;
        public event EventHandler<QrActionEnum> ExecuteAction;
        public event EventHandler<List<QrActionEnum>> ActionsUpdated;

        public QrResultViewModel(HelpdeskObjectInfo obj)
        {
            PageTitle = L.T("QR code info");

            HelpdeskObject = obj;
            FormattedDescription = RpcUtilities.GetFormattedDescription(HelpdeskObject);
        }

        /// <summary>
        /// Requires HelpdeskObject to be set. For example, an external user with preventive
        /// maintenance edit rights who scans a building part gets AddAssetToList and
        /// RegisterHelpdesk, but not Workorder.
        /// </summary>
        public void Initialize()
        {
            List<QrActionEnum> actions = new List<QrActionEnum>();

            UserSettings settings = UserCache.Instance.Settings;
            if (HelpdeskObject.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
            {
                if (settings.HasBuildingPartsAccess || settings.IsExternal)
                {
                    actions.Add(QrActionEnum.AddAssetToList);
                }
            }

            if (settings.HasHelpdeskAccess || settings.AllowEditHelpDesk || settings.AllowEditPreventiveMaintenance)
            {
                actions.Add(QrActionEnum.RegisterHelpdesk);
            }

            if (settings.AllowEditPreventiveMaintenance && !settings.IsExternal)
            {
                actions.Add(QrActionEnum.Workorder);
            }

            // Published before the request, so these choices stand when offline or on error. A
            // server result later replaces them.
            NotifyActionsChanged(actions);

            if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                try
                {
                    WS.S.BeginGetQrScanResult(HelpdeskObject.MasterID, HelpdeskObject.ObjectType, ErrorReceived,
                        UpdateQrObject);
                }
                catch (Exception e)
                {
                }
            }
        }

        private void ErrorReceived(Exception arg1, XElement arg2)
        {
            DispatchError();
        }

        /// <summary>
        /// Raises OnError with an empty message both for a service error and for a result without
        /// an object.
        /// </summary>
        private void DispatchError()
        {
            OnError?.Invoke(this, "");
        }

        private void UpdateQrObject(QrScanResult result)
        {
            ResponseReceived = true;

            if (result.HelpdeskObject == null)
            {
                DispatchError();
                return;
            }

            HelpdeskObject = result.HelpdeskObject;

            // Building parts trigger AddAssetToList straight away and skip the description and
            // action update.
            if (result.HelpdeskObject.ObjectType == CalbedexFmObjectTypeEnum.BP_BuildingPart)
            {
                ExecuteAction?.Invoke(this, QrActionEnum.AddAssetToList);
                return;
            }

            FormattedDescription = RpcUtilities.GetFormattedDescription(HelpdeskObject);
            NotifyActionsChanged(result.Actions);
        }

        private void NotifyActionsChanged(List<QrActionEnum> actions)
        {
            ActionsUpdated?.Invoke(this, actions);
        }

        /// <summary>
        /// Maps an action to its localized button text. Unknown actions give an empty string.
        /// </summary>
        public string ActionToString(QrActionEnum action)
        {
            switch (action)
            {
                case QrActionEnum.AddAssetToList:
                    return L.T("Open asset");
                case QrActionEnum.Workorder:
                    return L.T("Create workorder");
                case QrActionEnum.RegisterHelpdesk:
                    return L.T("Register helpdesk");
                default:
                    return string.Empty;
            }
        }
    }
}
