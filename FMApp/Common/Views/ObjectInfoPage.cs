/*
 * Shows a read-only table of label and value pairs for one object, chosen by its master id and
 * type. The view model raises InfoChanged when its data is ready. The page then detaches that
 * handler and rebuilds the table once from GetInformation, placing every pair in a single section.
 */
namespace FMApp.Common.Views
{
    using FMApp.Common.ViewModels;

    using System.Collections.Generic;
    using System.Linq;

    using global::Common.Controls;
    using global::Common.Controls.Form;
    using global::Common.Extensions;
    using global::Common.Utilities;
    using global::Common.ViewModels;
    using global::Common.Views;

    using global::Xamarin.Forms;

    using FM.Service;

    internal class ObjectInfoPage : TablePage
    {
        private ObjectInfoViewModel ViewModel;

        public ObjectInfoPage(int objectMasterID, CalbedexFmObjectTypeEnum type)
        {
            this.ViewModel = new ObjectInfoViewModel(objectMasterID, type);
            this.ViewModel.InfoChanged += this.ViewModel_InfoChanged;
            this.BindingContext = this.ViewModel;
            // Adds a close button labelled "OK".
            this.AddCloseButton("OK");
        }

        private void ViewModel_InfoChanged(object sender, System.EventArgs e)
        {
            // The handler detaches first, so the table is rebuilt only on the first change.
            this.ViewModel.InfoChanged -= this.ViewModel_InfoChanged;
            this.SetListItems();
        }

        protected override List<FormSection> GetListItems()
        {
            var entries = this.ViewModel.GetInformation().Select(x =>
            {
                var entry = new NavigateFormEntry(x.Key, x.Value);
                // With no accessory, the rows do not look tappable even though they are navigate
                // entries.
                entry.CellAccessory = AccessoryType.None;
                return entry;
            });
            return new List<FormSection>(new[]
            {
                new FormSection
                {
                    Children = entries.ToList<FormEntry>()
                },
            });
        }
    }
}
