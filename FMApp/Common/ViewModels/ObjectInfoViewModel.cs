/*
 * Loads name and value pairs describing one object from the web service and exposes them for
 * display. The constructor starts the request, or goes straight to the error path when offline.
 * SuccessHandler or ErrorHandler then clears IsBusy, sets the no-data text and calls
 * SetStatusChanged. Listeners get InfoChanged only when data arrived, and then read it through
 * GetInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Common.DependencyServices;
using Common.Utilities;
using Common.ViewModels;
using FM.Service;

namespace FMApp.Common.ViewModels
{
    class ObjectInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until a successful response arrives; GetInformation treats null as empty.
        /// </summary>
        List<LayerDataPair> Data;
        public event EventHandler InfoChanged;

        public ObjectInfoViewModel(int objectMasterID, CalbedexFmObjectTypeEnum type)
        {
            // Starts in the no-data, busy state until one of the handlers runs.
            NoData = true;
            IsBusy = true;
            if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                try
                {
                    WS.S.BeginGetLayerDataForObject(objectMasterID, type, ErrorHandler, SuccessHandler);
                } catch (Exception e) { }
            }
            else
            {
                // Going offline takes the same path as a service error, with no exception and no
                // XML.
                ErrorHandler(null, null);
            }

            // Only rooms get a specific page title.
            if (type == CalbedexFmObjectTypeEnum.Room)
            {
                PageTitle = L.T("Room information");
            }
        }

        private void SuccessHandler(List<LayerDataPair> r)
        {
            IsBusy = false;
            Data = r;
            // A null response and an empty response both count as no data.
            var b = Data?.Any() ?? false;
            NoData = !b;
            NoDataText = L.T("No data");
            if (b)
            {
                InfoChanged?.Invoke(this, EventArgs.Empty);
            }
            SetStatusChanged();
        }

        private void ErrorHandler(Exception e, XElement xml)
        {
            IsBusy = false;
            NoDataText = CalbedexUtil.GetErrorText();
            SetStatusChanged();
        }

        public List<KeyValuePair<string, string>> GetInformation()
        {
            // Only pairs with a non-blank value are kept, in response order.
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

            foreach (LayerDataPair i in Data ?? new List<LayerDataPair>())
            {
                Add(list, i.Name, i.Value);
            }

            return list;
        }

        private void Add(List<KeyValuePair<string, string>> list, string key, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                list.Add(new KeyValuePair<string, string>(key, value));
            }
        }
    }
}
