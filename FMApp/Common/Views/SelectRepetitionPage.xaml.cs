/*
 * Lets the user edit how a preventive plan repeats, and hands the result back through two events.
 * The constructor wires view-model events to alerts and date refreshes. It then builds one
 * "Repetition" form section whose entries depend on the plan's interval type, and rebuilds it
 * whenever the type changes. Interval-type and weekday choices go through an action sheet and a
 * day-selection subpage. Both recompute the next generated work order date. Saving or going back
 * with "Never" raises the description text first and then the plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FM.Common.Controls;
using FM.Common.Models;
using FM.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FMApp.Common.ViewModels;

namespace FMApp.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectRepetitionPage : ContentPage
    {
        /// <summary>
        /// Carries the edited plan to the caller. It is raised only after the checks in
        /// SelectRepetitonClicked pass, or from OnBackButtonPressed when the type is "Never".
        /// </summary>
        public event EventHandler<PreventivePlanMobile> RepetitionSelected;
        /// <summary>
        /// Carries the view model's description text, which ViewModel_RefreshDescriptionText keeps
        /// in sync with the footer label.
        /// </summary>
        public event EventHandler<string> RepetitionTextChangedHandler;
        public SelectRepetitionViewModel ViewModel;

        public SelectRepetitionPage(PreventivePlanMobile plan)
        {
            ViewModel = new SelectRepetitionViewModel(plan);
            // Handlers are attached before InitializeComponent, so view-model events raised later
            // can reach them.
            ViewModel.RefreshDescriptionText += ViewModel_RefreshDescriptionText;
            ViewModel.SelectRepetitionHandler += SelectRepetitonClicked;
            ViewModel.RefreshStartDate += ViewModel_RefreshStartDate;
            ViewModel.PromptTooHighInterval += ViewModel_PromptWrongInterval;
            ViewModel.PromptInvalidEndDate += ViewModel_PromptInvalidEndDate;

            this.BindingContext = ViewModel;
            // SetupUI must run after InitializeComponent, because it reads EditView and
            // SaveButton, which the XAML creates.
            InitializeComponent();
            SetupUI();
        }

        protected override bool OnBackButtonPressed()
        {
            // With "Never" there is nothing to validate, so going back counts as a selection and
            // reports it to the caller before the default back navigation.
            if (ViewModel.IntervalType == L.T("Never"))
            {
                RepetitionTextChangedHandler?.Invoke(this, ViewModel.DescriptionText);
                RepetitionSelected?.Invoke(this, ViewModel.Plan);
            }

            return base.OnBackButtonPressed();
        }
 
        private void ViewModel_PromptInvalidEndDate(object sender, EventArgs e)
        {
            DisplayAlert(L.T("Invalid end date"),
                L.T("The selected end date is earlier than the date for the next generated work order. Please select a later end date."), L.T("OK"));
        }

        private void ViewModel_RefreshDescriptionText(object sender, string e)
        {
            // Runs on the main thread because it sets a label. It also writes the text back into
            // the view model, so the events later send the same text the footer shows.
            Device.BeginInvokeOnMainThread(() =>
            {
                FooterLabel.Text = e; 
                ViewModel.DescriptionText = e;
            });
        }

        private void ViewModel_PromptWrongInterval(object sender, EventArgs e)
        {
            DisplayAlert(L.T("Error"), L.T("Invalid interval"), L.T("OK"));
        }

        private void ViewModel_RefreshStartDate(object sender, EventArgs e)
        {
            UpdateStartDate();
        }

        private async void SelectRepetitonClicked(object sender, EventArgs e)
        {
            // An interval of 0 is rejected for every type except "Never".
            if (ViewModel.Interval == 0 && ViewModel.IntervalType != L.T("Never"))
            {
                ViewModel_PromptWrongInterval(this, null);
                return;
            }

            // The end date (LastGeneratedWorkOrder) may be empty. If it is set, it must not come
            // before the next generated date, unless the type is "Never".
            if (ViewModel.LastGeneratedWorkOrder is not null &&
                 ViewModel.LastGeneratedWorkOrder < ViewModel.NextGeneratedWorkOrder && ViewModel.IntervalType != L.T("Never"))
            {
                ViewModel_PromptInvalidEndDate(this, null);
                return;
            }

            // The explanatory alert appears once. After the user dismisses it, the flag is set so
            // later saves skip it.
            if (!UserConfig.Instance.ShownUserPreventivePlanAlert)
            {
                await DisplayAlert(L.T("Creates a preventive plan"), L.T("These settings will create a preventive plan and generate work orders for the following 30 days."), L.T("OK"));
                UserConfig.Instance.ShownUserPreventivePlanAlert = true;
            }

            RepetitionTextChangedHandler?.Invoke(this, ViewModel.DescriptionText);
            RepetitionSelected?.Invoke(this, ViewModel.Plan);
        }

        private void SetupUI()
        {
            UpdateItems();
            NavigationPage.SetBackButtonTitle(this, L.T("Back"));
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the save button is shown without its icon.
                SaveButton.Icon = null;
            }
        }

        void UpdateItems()
        {
            // The form is rebuilt on the main thread. It copies EditView's current sections and
            // swaps out only the one whose UID matches "Repetition", so the other sections stay in
            // place.
            Device.BeginInvokeOnMainThread(() =>
            {
                var formItems = new List<FormSection>(EditView.Items);
                var repetitionSection = GetFormItems();
                var existingRepetitionItems = formItems.FirstOrDefault(x => x.UID == repetitionSection.UID);

                if (existingRepetitionItems != null)
                    formItems.Remove(existingRepetitionItems);
                formItems.Add(repetitionSection);

                EditView.UpdateItems(formItems);
            });
        }


        FormSection GetFormItems()
        {
            var section = new FormSection
            {
                UID = "Repetition",
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(ViewModel, 
                        "IntervalType")
                    {
                        Label = L.T("Interval type"),
                        Clicked = () => IntervalType_Tapped()
                    }
                }
            };

            {
                // For NoPlan, only the interval-type entry appears. Week adds an interval and a
                // day picker, while Month and Year add only an interval.
                switch (ViewModel.Plan.IntervalType)
                {
                    case PlanIntervalMobileTypeEnum.Week:
                        {
                            section.Children.AddRange(new FormEntry[]
                            {
                                new IntegerFormEntry(ViewModel,"Interval") {Label = L.T("Interval")},
                                new NavigateFormEntry(ViewModel,"Days"){Label = L.T("On day(s)"),
                                    Clicked = () => Days_Tapped()}
                            });
                            break;
                        }
                    case PlanIntervalMobileTypeEnum.Month:
                        {
                            section.Children.AddRange(new FormEntry[]
                            {
                                new IntegerFormEntry(ViewModel,"Interval") {Label = L.T("Interval")}
                            });
                            break;
                        }
                    case PlanIntervalMobileTypeEnum.Year:
                        {
                            section.Children.AddRange(new FormEntry[]
                            {
                                new IntegerFormEntry(ViewModel,"Interval") {Label = L.T("Interval")}
                            });
                            break;
                        }
                }

                // The date entries are shown for every type except NoPlan.
                if (ViewModel.Plan.IntervalType != PlanIntervalMobileTypeEnum.NoPlan)
                {
                    section.Children.AddRange(new FormEntry[]
                    {
                        new DateFormEntry(ViewModel, "NextGeneratedWorkOrder") {Label = L.T("Next generated task")},
                        new DateFormEntry(ViewModel, "LastGeneratedWorkOrder") { Label=L.T("End date")}
                    });
                }
            }

            return section;
        }

        async void Days_Tapped()
        {
            var weekDays = new List<int>();
            // Weekdays is a comma-separated list of integers, for example "1,3". When it is null
            // or empty, the subpage starts with no days selected.
            if (!string.IsNullOrEmpty(ViewModel.Plan.Weekdays))
            {
                weekDays = ViewModel.Plan.Weekdays
                    ?.Split(',')
                    .Select(int.Parse)
                    .ToList();
            }

            var selectionPage = new SelectRepetitionDaysPage(weekDays);
            selectionPage.ItemsSelected += WeekDaysSelected;

            await Navigation.PushAsyncFixed(selectionPage);
        }

        void WeekDaysSelected(object sender, List<int> weekDays)
        {
            var page = (SelectRepetitionDaysPage)sender;
            // The handler is detached, so this page cannot run it again for the same subpage.
            page.ItemsSelected -= WeekDaysSelected;
            // Sorting stores the days in ascending order. UpdateStartDate relies on that order to
            // pick the earliest remaining day first.
            weekDays.Sort();
            ViewModel.Days = string.Join(",", weekDays);
           
            UpdateStartDate();
            
            Navigation.PopAsyncFixed();
        }

        async void IntervalType_Tapped()
        {
            // The options are localized strings, and the picked string is stored as is. Elsewhere
            // it is compared against L.T("Never").
            var type = await DisplayActionSheet(
                L.T("Select interval type"),
                null,
                null,
                L.T("Never"),
                L.T("Weekly"),
                L.T("Monthly"),
                L.T("Yearly")
                );
            ViewModel.IntervalType = type;
            
            // The section is rebuilt so its entries match the new type, and the next generated
            // date is then reset for that type.
            UpdateItems();
            UpdateStartDate();
        }

        /// <summary>
        /// Sets NextGeneratedWorkOrder to today for non-weekly plans, for weekly plans with no
        /// days, and when today is one of the chosen days. Otherwise it sets the first chosen day.
        /// </summary>
        private void UpdateStartDate()
        {
            if (ViewModel.plan.IntervalType == PlanIntervalMobileTypeEnum.Week)
            {
                if (string.IsNullOrEmpty(ViewModel.Plan.Weekdays))
                {
                    ViewModel.NextGeneratedWorkOrder = DateTime.Today;
                    return;
                }

                var weekDays = ViewModel.Plan.Weekdays.Split(',').Select(s => int.Parse(s)).ToList();
                // Day numbers come from DayOfWeek, so Sunday is 0 and Saturday is 6. The stored
                // weekday numbers are compared on that scale.
                var todaysDayOfWeek = (int)DateTime.Today.DayOfWeek;
                if (!weekDays.Contains(todaysDayOfWeek))
                {
                    // This finds the chosen days still ahead in the current week. For example,
                    // with days "5" and today Thursday (4), it picks 5 and adds 1 day, which gives
                    // Friday.
                    var matchingWeekdaysLeftInWeek = weekDays.Where(w => w > todaysDayOfWeek).ToList();
                    DateTime nextWorkOrderDate;
                    if (matchingWeekdaysLeftInWeek.Count > 0)
                    {
                        var matchingWeekday = matchingWeekdaysLeftInWeek[0];
                        nextWorkOrderDate = DateTime.Today.AddDays(matchingWeekday - todaysDayOfWeek);
                    }
                    else
                    {
                        // No chosen day is left this week, so it jumps Interval weeks ahead to the
                        // first stored day. For example, with days "1,3", today 4 and Interval 1,
                        // it adds 7 − 3 = 4 days, which lands on Monday. With Interval 2 it adds
                        // 11 days.
                        var daysToAdd = 7 * ViewModel.Interval - (todaysDayOfWeek - weekDays[0]);
                        nextWorkOrderDate = DateTime.Today.AddDays(daysToAdd);
                    }
                    ViewModel.NextGeneratedWorkOrder = nextWorkOrderDate;
                }
                else
                {
                    ViewModel.NextGeneratedWorkOrder = DateTime.Today;
                }
            }
            else
            {
                ViewModel.NextGeneratedWorkOrder = DateTime.Today;
            }
        }
    }
}
