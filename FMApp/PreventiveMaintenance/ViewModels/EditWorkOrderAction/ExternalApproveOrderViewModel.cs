/*
 * Gathers a note, an execution date, an expected cost and photos for approving an external work
 * order, then writes them onto the order and queues an ExternalApprove action in the outbox. The
 * form shows the order's deadline and limits the date picker to the span from now until that
 * deadline. The ExecutionDate setter also refuses later dates with an alert. IsValid reports the
 * execution date as missing while none is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Common.Caching.Synchronization;
using Common.Controls;
using Common.Controls.Form;
using Common.Controls.Form.Entries;
using Common.Caching;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using FM.PreventiveMaintenance.Caching;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;

namespace FMApp.PreventiveMaintenance.ViewModels.EditWorkOrderAction
{
    public class ExternalApproveOrderViewModel : PMActionViewModel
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

        /// <summary>
        /// Compared with exact double equality, so only an identical value skips the change notice.
        /// </summary>
        double externalExpectedCost;
        public double ExternalExpectedCost
        {
            get { return externalExpectedCost; }
            set
            {
                if (externalExpectedCost == value)
                    return;
                externalExpectedCost = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts null; the getter also reports DateTime.MinValue as null, so a default date never
        /// counts as chosen in IsValid.
        /// </summary>
        DateTime? _ExecutionDate = null;
        public DateTime? ExecutionDate
        {
            get => _ExecutionDate == DateTime.MinValue ? null : _ExecutionDate;
            set
            {
                if (Equals(_ExecutionDate, value))
                    return;

                // Dates are cut to midnight before the deadline check, so a later time of day on
                // the deadline day does not by itself fail the check when EndDate is at midnight.
                if (value != null)
                {
                    // Remove time
                    value= value.Value.Date;

                    // If execution date is set after deadline date, Show alert
                    if(value > WorkOrder.EndDate)
                    {
                        // The rejected date is not stored and no change notice is raised, so the
                        // previous value stays.
                        ShowAlert(L.T("Invalid execution date title"), L.T("Execution date set after deadline"));
                        return;
                    }

                    _ExecutionDate = value;
                    OnPropertyChanged();
                }
                else
                {
                    _ExecutionDate = null;
                }
            }
        }

        /// <summary>
        /// Formats the deadline with a Danish culture, so the month name comes out in Danish
        /// whatever the device language, followed by the day and the four-digit year.
        /// </summary>
        public string DeadlineDisplayText => WorkOrder.EndDate.ToString("MMMM d yyyy", new CultureInfo("da-DK"));

        public ExternalApproveOrderViewModel(WorkOrderMobile workOrder)
        {
            WorkOrder = workOrder;

        }

        public override List<FormSection> GetFormItems(EditWorkOrderActionPage page)
        {

            // Three sections: the note, then the read-only deadline with the date and cost
            // entries, then photos; the date picker's bounds are read once, when the form is
            // built.
            return new List<FormSection>
            {
                new FormSection
                {
                    Children = new List<FormEntry>
                    {
                        new TextMultiLineFormEntry(this, nameof(Comment))
                        {
                            Label = Language.Translate("Note"),
                            MinimumLines = 1
                        }
                    }
                },

                new FormSection
                {
                    Children = new List<FormEntry>
                    {
                        new LabelFormEntry
                        {
                            Label = L.T("Customer deadline"),
                            Value = DeadlineDisplayText
                        },
                        new DateFormEntry(this, nameof(ExecutionDate))
                        {
                            Label = L.T("Execution date"),
                            IsRequired = true,
                            MinimumDate = DateTime.Now,
                            MaximumDate = WorkOrder.EndDate
                        },
                        new FloatFormEntry(this, nameof(ExternalExpectedCost))
                        {
                            Label = L.T("Expected cost"),
                            SelectAllOnFocus = true
                        },
                    }
                },

                new FormSection
                {
                    Children = new List<FormEntry>
                    {
                        new PhotoFormEntry(page, this, nameof(Photos)) // must be last item to avoid focus on item
                    }
                }
            };
        }

        protected override void Persist()
        {
            WorkOrder.CompletionMessage = Comment?.Trim();
            WorkOrder.ExternalExpectedCost = ExternalExpectedCost;
            // With no date chosen, the order keeps the execution date it already had.
            if (ExecutionDate.HasValue)
                WorkOrder.ExecutionDate = ExecutionDate.Value;
            // Each file becomes a MobilePhoto holding only its bytes, replacing the order's photo
            // list.
            WorkOrder.Photos = Photos.Select(x => new MobilePhoto { Data = x.FileBytes }).ToList();

            // The action is built after every field is set, so it is created from the updated
            // order.
            var action = new WorkOrderAction(WorkOrder, WorkOrderMobileAction.ExternalApprove);
            Outbox<WorkOrderAction>.Instance.AddAction(action);
            Outbox<WorkOrderAction>.Instance.Fire();
        }

        protected override bool IsValid(List<string> missingFields)
        {
            if(ExecutionDate == null)
            {
                missingFields.Add(Language.Translate("Execution date"));
            }

            // Returns false if the caller's list already held entries.
            return missingFields.Count == 0;
        }
    }
}
