/*
 * Edits the repetition settings of a preventive plan, writing every change straight into the plan
 * object. The interval, interval type, weekdays and start and end dates each update the plan. Each
 * then asks the service for a fresh description, which is passed on through
 * RefreshDescriptionText. Invalid input is reported by events rather than exceptions. An interval
 * above 1000 is rejected through PromptTooHighInterval, and an end date before the start is stored
 * but flagged through PromptInvalidEndDate. The page listens to these events to show prompts and
 * refresh its display.
 */
using System;
using FM.Service;
using Common.ViewModels;
using System.Windows.Input;
using Common.Utilities;

namespace FMApp.Common.ViewModels
{
    public class SelectRepetitionViewModel : ViewModelBase
    {
        public PreventivePlanMobile plan;

        public event EventHandler SelectRepetitionHandler = null;
        public event EventHandler<string> RefreshDescriptionText = null;
        public event EventHandler RefreshStartDate = null;

        public event EventHandler PromptTooHighInterval = null;
        public event EventHandler PromptInvalidEndDate = null;
        public ICommand SelectRepetitionCommand { get; }

        private string _descriptionText = "";

        public SelectRepetitionViewModel(PreventivePlanMobile plan)
        {
            this.Plan = plan;
            this.PageTitle = L.T("Repetition");

            // The command does nothing itself; the page reacts to SelectRepetitionHandler to open
            // the interval type choice.
            this.SelectRepetitionCommand = new ClickCommand(() => SelectRepetitionHandler?.Invoke(this, null));
        }

        public PreventivePlanMobile Plan
        {
            get { return plan; }
            set
            {
                if (Equals(plan, value)) return;

                plan = value;
                OnPropertyChanged("Interval");
                OnPropertyChanged("IntervalType");
                OnPropertyChanged("ShowDescriptionText");
                OnPropertyChanged("NextGeneratedWorkOrder");
                OnPropertyChanged("LastGeneratedWorkOrder");
                OnPropertyChanged("Plan");

                // Each assignment here goes through a property setter that compares against the
                // plan's own value. Interval and the dates therefore usually return at once, which
                // is why the repeat-day fields are set directly below. The enum name from ToString
                // matches none of the translated labels, unless a translation happens to equal it.
                // The type therefore stays as it is, and only notifications and a description
                // refresh follow. Days rebuilds its display text when the plan has weekdays.
                IntervalType = Plan.IntervalType.ToString();
                Interval = Plan.Interval;
                Days = Plan.Weekdays;
                NextGeneratedWorkOrder = Plan.StartDateUTC;
                Plan.MonthRepeatOnDay = Plan.StartDateUTC.Day;
                Plan.YearRepeatOnDayOfMonth = Plan.StartDateUTC.Day;
                Plan.YearRepeatOnMonth = Plan.StartDateUTC.Month;
                LastGeneratedWorkOrder = Plan.EndDateUTC;
            }
        }

        /// <summary>
        /// Hides the base PageTitle with its own backing field.
        /// </summary>
        public new string PageTitle
        {
            get { return _PageTitle; }
            set
            {
                if (string.Equals(_PageTitle, value))
                    return;

                _PageTitle = value;
                OnPropertyChanged("PageTitle");
            }
        }
        private string _PageTitle;

        public int Interval
        {
            get { return Plan.Interval; }
            set
            {
                if (Interval == value)
                    return;
                // A value such as 1500 is rejected and the plan keeps its old interval; a value
                // such as 12 is stored and RefreshStartDate is raised so the start date can be
                // recalculated.
                if (value > 1000)
                {
                    PromptTooHighInterval?.Invoke(this, null);
                }
                else
                {
                    Plan.Interval = value;
                    RefreshStartDate?.Invoke(this, null);
                    OnPropertyChanged("Interval");
                    UpdateDescriptionText();
                }
            }
        }

        public string IntervalType
        {
            get
            {
                switch (Plan.IntervalType)
                {
                    case PlanIntervalMobileTypeEnum.Week:
                        return L.T("Weekly");
                    case PlanIntervalMobileTypeEnum.Month:
                        return L.T("Monthly");
                    case PlanIntervalMobileTypeEnum.Year:
                        return L.T("Yearly");
                    case PlanIntervalMobileTypeEnum.NoPlan:
                    default:
                        return L.T("Never");
                }
            }
            set
            {
                // Setting a label that is not one of the four translated labels leaves the plan's
                // type unchanged, but still raises notifications and requests a new description.
                if (string.Equals(IntervalType, value))
                    return;

                if (value == L.T("Weekly"))
                {
                    Plan.IntervalType = PlanIntervalMobileTypeEnum.Week;
                }
                if (value == L.T("Monthly"))
                {
                    Plan.IntervalType = PlanIntervalMobileTypeEnum.Month;
                }
                if (value == L.T("Yearly"))
                {
                    Plan.IntervalType = PlanIntervalMobileTypeEnum.Year;
                }
                if (value == L.T("Never"))
                {
                    Plan.IntervalType = PlanIntervalMobileTypeEnum.NoPlan;
                }
                OnPropertyChanged("IntervalType");
                UpdateDescriptionText();
                OnPropertyChanged("ShowDescriptionText");
            }
        }

        public string DescriptionText
        {
            get
            {
                return _descriptionText;
            }
            set
            {
                if (string.Equals(_descriptionText, value))
                    return;

                _descriptionText = value;
                OnPropertyChanged("DescriptionText");
            }
        }

        private string _days;

        public string Days
        {
            get
            {
                return _days;
            }
            set
            {
                if (string.Equals(_days, value))
                    return;
             
                // The plan keeps the raw comma-separated numbers, 1 for Monday to 7 for Sunday,
                // while the property reads back translated day names. For example, "1,3,5" reads
                // back as "Monday, Wednesday, Friday".
                Plan.Weekdays = value;
                string daysString = "";
                string comma = "";
                var allDaysString = value.Split(',');
                foreach (var day in allDaysString)
                {
                    switch (day)
                    {
                        case "1":
                            daysString += comma + L.T("Monday");
                            break;
                        case "2":
                            daysString += comma + L.T("Tuesday");
                            break;
                        case "3":
                            daysString += comma + L.T("Wednesday");
                            break;
                        case "4":
                            daysString += comma + L.T("Thursday");
                            break;
                        case "5":
                            daysString += comma + L.T("Friday");
                            break;
                        case "6":
                            daysString += comma + L.T("Saturday");
                            break;
                        case "7":
                            daysString += comma + L.T("Sunday");
                            break;
                    }
                    comma = ", ";
                }

                // Longer text is cut to 35 characters plus "..". For example, "Monday, Tuesday,
                // Wednesday, Thursday" is 36 characters and so loses its final letter.
                if (daysString.Length > 35)
                    _days = daysString.Substring(0, 35) + "..";
                else
                    _days = daysString;

                OnPropertyChanged("Days");
                UpdateDescriptionText();
            }
        }

        public bool ShowDescriptionText
        {
            get
            {
                // Depends on the translated label, so it stays correct in any language.
                return IntervalType != L.T("Never");
            }
        }

        public DateTime NextGeneratedWorkOrder
        {
            get { return Plan.StartDateUTC; }
            set
            {
                if (Equals(NextGeneratedWorkOrder, value))
                    return;

                // The monthly and yearly repeat fields follow the start date: a start on day 15 of
                // month 3 sets MonthRepeatOnDay and YearRepeatOnDayOfMonth to 15 and
                // YearRepeatOnMonth to 3.
                Plan.MonthRepeatOnDay = value.Day;
                Plan.YearRepeatOnDayOfMonth = value.Day;
                Plan.YearRepeatOnMonth = value.Month;
                Plan.StartDateUTC = value;

                OnPropertyChanged("NextGeneratedWorkOrder");
                UpdateDescriptionText();
            }
        }

        public DateTime? LastGeneratedWorkOrder
        {
            get { return Plan.EndDateUTC; }
            set
            {
                if (Equals(LastGeneratedWorkOrder, value))
                    return;

                // The end date is stored before validation, so an end earlier than the start stays
                // in the plan and only raises a prompt; null means no end.
                Plan.EndDateUTC = value;

                if (value.HasValue && value < NextGeneratedWorkOrder)
                {
                    PromptInvalidEndDate?.Invoke(this, null);
                }

                OnPropertyChanged("LastGeneratedWorkOrder");
                UpdateDescriptionText();
            }
        }

        private void UpdateDescriptionText()
        {
            // When the type is Never, the description is cleared locally without a service call.
            if (IntervalType == L.T("Never"))
            {
                RefreshDescriptionText?.Invoke(this, "");
                return;
            }
            try
            {
                // The description is fetched asynchronously and passed on as it arrives.
                // Exceptions thrown while starting the request are swallowed, leaving the previous
                // text in place.
                WS.S.BeginGetDescriptionText(plan, null, (s) =>
                {
                    RefreshDescriptionText?.Invoke(this, s);
                });
            }
            catch
            {
            }
        }
    }
}
