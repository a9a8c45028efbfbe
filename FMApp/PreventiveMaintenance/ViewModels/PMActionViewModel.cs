/*
 * Base for screens that edit one preventive maintenance work order action. Subclasses supply the
 * form sections, the validation and the saving, while this class turns Send into validate, save,
 * then notify. The view is reached only through events: sending, missing fields, errors, page
 * navigation, popping and the add-reporting request. The completion footer's visibility and texts
 * are bindable properties. IncludeAddReporting is derived from three of them and is re-announced
 * whenever any of the three changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.Caching;
using Common.Controls.Form;
using Common.Utilities;
using Common.ViewModels;
using FM.Common.Caching;
using FM.PreventiveMaintenance.Utilities;
using FM.Service;
using FMApp.PreventiveMaintenance.Views;

namespace FMApp.PreventiveMaintenance.ViewModels
{
    public abstract class PMActionViewModel : ViewModelBase
    {
        /// <summary>
        /// Plain public fields with no change notification; PageTitle is derived from Action, and
        /// SetupAddReportingFooter dereferences WorkOrder directly.
        /// </summary>
        public FM.PreventiveMaintenance.Caching.WorkOrderMobileAction Action;
        public TicketMobile HelpDesk;
        public WorkOrderMobile WorkOrder;

        protected PMActionViewModel()
        {
            SendCommand = new ClickCommand(Send);
            // Raises the same event with the same null arguments as AddReporting.
            AddReportingCommand = new ClickCommand(() => AddReportingClicked?.Invoke(this, null));
        }

        public event EventHandler SendHandler;

        public event EventHandler<List<string>> MissingFieldsHandler;

        public event EventHandler<List<string>> DisplayErrorHandler;

        public event EventHandler<Xamarin.Forms.Page> NavigateToPageHandler;

        public event EventHandler PopPageHandler;

        public ICommand SendCommand { get; }

        public ICommand AddReportingCommand { get; }

        public event EventHandler AddReportingClicked;

        private bool _CompletionLabelVisible;
        public bool CompletionLabelVisible
        {
            get => _CompletionLabelVisible;
            set
            {
                if (value == _CompletionLabelVisible)
                {
                    return;
                }

                _CompletionLabelVisible = value;
                OnPropertyChanged(nameof(CompletionLabelVisible));
                // IncludeAddReporting depends on this value, so its change is announced too.
                OnPropertyChanged(nameof(IncludeAddReporting));
            }
        }

        private string completionLabelText;
        public string CompletionLabelText
        {
            get => completionLabelText;
            set
            {
                if (string.Equals(completionLabelText, value, StringComparison.Ordinal))
                {
                    return;
                }
                completionLabelText = value;
                OnPropertyChanged();
            }
        }
        private bool _CompletionButtonVisible;

        public bool CompletionButtonVisible
        {
            get => _CompletionButtonVisible;
            set
            {
                if (value == _CompletionButtonVisible)
                {
                    return;
                }

                _CompletionButtonVisible = value;
                OnPropertyChanged(nameof(CompletionButtonVisible));
                OnPropertyChanged(nameof(IncludeAddReporting));
            }
        }

        private string completionButtonText;
        public string CompletionButtonText
        {
            get => completionButtonText;
            set
            {
                if (string.Equals(completionButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }
                completionButtonText = value;
                OnPropertyChanged();
            }
        }

        private string addReportingProperty;
        public string AddReportingProperty
        {
            get => addReportingProperty;
            set
            {
                if (string.Equals(addReportingProperty, value, StringComparison.Ordinal))
                {
                    return;
                }
                addReportingProperty = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when some part of the completion footer is shown and there are topics to
        /// report on.
        /// </summary>
        public bool IncludeAddReporting => (CompletionLabelVisible || CompletionButtonVisible) && HasAvailableTopics;

        public bool HasAvailableTopics
        {
            get => _HasAvailableTopics;
            set
            {
                if (_HasAvailableTopics == value)
                {
                    return;
                }
                _HasAvailableTopics = value;
                OnPropertyChanged(nameof(IncludeAddReporting));
                OnPropertyChanged(nameof(HasAvailableTopics));
            }
        }
        private bool _HasAvailableTopics;

        public override string PageTitle => WorkOrderUtilities.GetDisplayName(Action);

        /// <summary>
        /// Returns a new empty list when there is no work order or no infos, so items added to that
        /// list are not kept.
        /// </summary>
        public List<HelpdeskObjectInfo> HelpDeskObjects => WorkOrder?.HelpdeskInfos ?? new List<HelpdeskObjectInfo>();

        public abstract List<FormSection> GetFormItems(EditWorkOrderActionPage page);

        public void Send()
        {
            var valid = ValidateForm();
            if (!valid)
            {
                return;
            }
            // Persist runs before SendHandler, and neither runs when validation fails.
            Persist();
            SendHandler?.Invoke(this, EventArgs.Empty);
        }

        public void AddReporting()
        {
            AddReportingClicked?.Invoke(this, null);
        }

        /// <summary>
        /// Subclasses fill missingFields through IsValid. The event fires only if names were added,
        /// while the returned result decides on its own, so a false result with no names neither
        /// sends nor reports anything.
        /// </summary>
        protected bool ValidateForm()
        {
            var missingFields = new List<string>();
            var result = IsValid(missingFields);
            if (missingFields.Count > 0)
            {
                MissingFieldsHandler?.Invoke(this, missingFields);
            }

            return result;
        }

        protected void ShowAlert(string title, string message)
        {
            // The two-item list holds the title first, then the message.
            DisplayErrorHandler?.Invoke(this, new List<string> {title, message});
        }

        protected void SetupAddReportingFooter()
        {
            // Without helpdesk infos nothing here runs, so earlier footer values stay as they
            // were.
            if (WorkOrder.HelpdeskInfos?.Any() == true)
            {
                // A configured custom button text selects the custom label and button texts;
                // otherwise the label is hidden and the default button text is used. The button is
                // shown in both cases.
                if (!string.IsNullOrEmpty(UserCache.Instance.Settings.TaskCompletion_CustomButton))
                {
                    CompletionLabelVisible = true;
                    CompletionLabelText = L.T(UserCache.Instance.Settings.TaskCompletion_CustomLabel);
                    CompletionButtonText = L.T(UserCache.Instance.Settings.TaskCompletion_CustomButton);
                }
                else
                {
                    CompletionLabelVisible = false;
                    CompletionButtonText = L.T("Send ticket");
                }

                CompletionButtonVisible = true;
            }
        }

        protected void NavigateToPage(Xamarin.Forms.Page page)
        {
            // Only raises the event; the subscriber performs the navigation, and nothing happens
            // if there is none.
            NavigateToPageHandler?.Invoke(this, page);
        }

        protected void PopPage()
        {
            PopPageHandler?.Invoke(this, EventArgs.Empty);
        }

        protected abstract void Persist();

        protected abstract bool IsValid(List<string> missingFields);
    }
}
