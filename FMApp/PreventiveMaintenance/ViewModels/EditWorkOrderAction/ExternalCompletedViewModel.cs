/*
 * Collects a note, photos and, unless QR check-in is enabled, time spent for completing external
 * work on a work order. It then writes these onto the order, saves the user config and queues a
 * CompleteExternalWork action. The constructor seeds the time from the order, and GetFormItems
 * builds the form from the current user settings. IsValid mirrors those settings, skipping the
 * time check entirely when QR check-in hides the time entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Common.Views;
using FM.Common.Caching;
using FM.Common.Models;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
    public class ExternalCompletedViewModel : PMActionViewModel
    {
        string comment;
        public string Comment
        {
            get { return comment; }
            set
            {
                if (string.Equals(comment, value, StringComparison.Ordinal))
                    return;
                comment = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// -1 stands for no time entered; the constructor replaces it only with a positive value
        /// from the order.
        /// </summary>
        int minutesRegistered = -1;
        public int MinutesRegistered
        {
            get { return minutesRegistered; }
            set
            {
                if (minutesRegistered == value)
                    return;
                minutesRegistered = value;
                OnPropertyChanged();
            }
        }

        #region TimeAccount
        string timeAccountName;
        public string TimeAccountName
        {
            get { return timeAccountName; }
            set
            {
                if (string.Equals(timeAccountName, value, StringComparison.Ordinal))
                    return;
                timeAccountName = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Written onto the order in Persist together with TimeAccountName, and 0 if no account was
        /// set.
        /// </summary>
        int timeAccountMasterID;
        public int TimeAccountMasterID
        {
            get { return timeAccountMasterID; }
            set
            {
                if (timeAccountMasterID == value)
                    return;
                timeAccountMasterID = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Begins empty, so Persist can project it without a null check.
        /// </summary>
        ObservableCollection<DocumentFile> photos = new ObservableCollection<DocumentFile>();
        public ObservableCollection<DocumentFile> Photos
        {
            get { return photos; }
            set
            {
                if (Equals(photos, value))
                    return;
                photos = value;
                OnPropertyChanged();
            }
        }

        public ExternalCompletedViewModel(WorkOrderMobile workOrder)
        {
            WorkOrder = workOrder;
            // Example: an order with 45 minutes starts the form at 45, while one with 0 keeps -1,
            // which IsValid counts as missing when time is required.
            if (workOrder.MinutesRegistered > 0)
            {
                MinutesRegistered = workOrder.MinutesRegistered;
            }
        }

        public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
        {
            // Runs before the sections are built and before IncludeAddReporting is read.
            SetupAddReportingFooter();

            var formItems = new List<FormSection>();

            // Built with only the note and photo entries, so that the time entry can be slotted in
            // between them below.
            var timeSpentFormItems = new FormSection
            {
                Title = "",
                Children = new List<FormEntry>
                    {
                        new TextMultiLineFormEntry(this, nameof(Comment))
                        {
                            Label = Language.Translate("Note"),
                            MinimumLines = 1
                        },
                        new PhotoFormEntry(page, this, nameof(Photos)) // must be last item to avoid focus on item
                    }
            };

            if (!UserCache.Instance.Settings.IsQRCheckInEnabled)
            {
                // Index 1 puts the time entry after the note and keeps the photo entry last; the
                // entry is required only when TimeRegistrationRequired is on.
                timeSpentFormItems.Children.Insert(1, new TimeDurationFormEntry(this, nameof(MinutesRegistered))
                {
                    Label = L.T("Time spent"),
                    IsRequired = UserCache.Instance.Settings.TimeRegistrationRequired
                });
            }

            formItems.Add(timeSpentFormItems);

            // Adds a section with a single button that calls AddReporting, but only when
            // IncludeAddReporting is set.
            if (IncludeAddReporting)
            {
                formItems.Add(new FormSection
                {
                    Title = CompletionLabelText,
                    Children = new List<FormEntry>
                    {
                        new NavigateFormEntry(this, nameof(AddReportingProperty))
                        {
                            Image ="Plus.png",
                            ImageTintColor = CalbedexUtil.CalbedexDarkGreenColor,
                            LabelColor = CalbedexUtil.CalbedexDarkGreenColor,
                            Label = CompletionButtonText,
                            CellAccessory = AccessoryType.Chevron,
                            Clicked = AddReporting
                        }
                    }
                });
            }
            return formItems;
        }

        async void TimeAccount_Tapped()
        {
            try
            {
                var items = await WS.S.GetTimeAccountMobilesAsync();

                var page = new SelectItemPage(L.T("Select time account"),
                    items.Select(t =>
                            new ListItem
                            {
                                Data = t,
                                Name = t.Name
                            })
                        .ToList());
                page.Cancelled += AccountCancelled;
                page.ItemSelected += AccountSelected;
                NavigateToPage(page);
            }
            catch (Exception)
            {
            }
        }

        void AccountCancelled(object sender, EventArgs e)
        {
            (sender as SelectItemPage).ItemSelected -= AccountSelected;
            PopPage();
        }

        void AccountSelected(object sender, ListItem e)
        {
            (sender as SelectItemPage).ItemSelected -= AccountSelected;
            if (e?.Data != null)
            {
                TimeAccountName = (e.Data as TimeAccountMobile).Name;
                TimeAccountMasterID = (e.Data as TimeAccountMobile).MasterID;
            }
            PopPage();
        }

        protected override void Persist()
        {
            // Fields are set on WorkOrder before the action is built from it; with QR check-in
            // enabled, the time written is whatever the constructor seeded, or -1 if the order had
            // none.
            WorkOrder.MinutesRegistered = MinutesRegistered;
            WorkOrder.TimeAccountName = TimeAccountName;
            WorkOrder.TimeAccountMasterID = TimeAccountMasterID;
            // Trimmed note, or null when nothing was typed.
            WorkOrder.CompletionMessage = Comment?.Trim();
            // Each file is reduced to its bytes in a new MobilePhoto, replacing the order's
            // existing list.
            WorkOrder.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();

            UserConfig.Instance.Save();

            var action = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.CompleteExternalWork);
            Outbox<WorkOrderAction>.Instance.AddAction(action);
            Outbox<WorkOrderAction>.Instance.Fire();
        }

        protected override bool IsValid(List<string> missingFields)
        {
            // With QR check-in enabled the form has no time entry, so validation passes without
            // looking at the time or at the caller's list.
            if (UserCache.Instance.Settings.IsQRCheckInEnabled)
            {
                return true;
            }

            // Example: with the setting on, 0 or -1 minutes adds "Time spent", while 30 minutes
            // passes.
            if (MinutesRegistered <= 0 && UserCache.Instance.Settings.TimeRegistrationRequired)
                missingFields.Add(Language.Translate("Time spent"));


            // Returns false if the list already held any entry.
            return missingFields.Count == 0;
        }
    }
}
